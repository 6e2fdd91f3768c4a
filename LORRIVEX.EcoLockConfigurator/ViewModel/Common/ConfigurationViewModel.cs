/*
 * Builds a tree of view models that mirrors a lock configuration's property groups, and turns each
 * property into an editor view model chosen by its value type and read-only flag. Validation
 * results and edits flow upward. Each group records its children's errors, sets its own Error flag
 * and re-raises the validation event to its parent, while property edits are forwarded unchanged
 * up to the root. ConfigurationViewModel is the root of that tree; it keeps the underlying
 * LockConfiguration and marks itself changed whenever any edit reaches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.Managers;
using System.ComponentModel;
using LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationModels;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common;

public class ConfigurationPropertyGroupViewModel : ViewModelBase
{

	public event EventHandler<ValidationEventArg> ValidationChanged;

	public event EventHandler ConfigurationPropertyChangedEvent;

	public int[] GroupId => _configurationGroup.GroupId;

	public string Name => _configurationGroup.Name;
	
	public int ConfigurationHashWithoutValues { get; }

	public bool Error
	{
		get => _error;
		private set
		{
			if (_error != value)
			{
				_error = value;
				OnPropertyChanged();
			}
		}
	}

	protected bool _isSelected;
	public bool IsSelected
	{
		get => _isSelected;
		set
		{
			if (value != _isSelected)
			{
				_isSelected = value;
				OnPropertyChanged();
			}
		}
	}

	public List<ConfigurationPropertyGroupViewModel> PropertyGroupViewModels { get; } = new();

	public List<PropertyViewModelBase> PropertyViewModels { get; } = new ();
	
	private readonly PropertyGroup _configurationGroup;
	/// <summary>
	/// Keys are arrays and so compare by reference: an entry is replaced or removed only when a
	/// later event carries the same GroupId array instance.
	/// </summary>
	protected readonly Dictionary<int[], string> _errors = new();
	protected bool _error;

	public ConfigurationPropertyGroupViewModel(PropertyGroup configurationGroup, EcoLockService lockService, IUIManager uIManager)
	{
		_configurationGroup = configurationGroup;
		ConfigurationHashWithoutValues = configurationGroup.GetHashCodeWithoutValues();

		// Child groups with an empty name, or with no sub-groups and no properties, are skipped.
		// The rest are built recursively in LevelId order, and any child whose built view model
		// ends up empty, such as one holding only unnamed sub-groups, is dropped too.
		PropertyGroupViewModels = configurationGroup.PropertyGroups.Values
			.Where(g => !string.IsNullOrEmpty(g.Name) && (g.PropertyGroups.Count > 0 || g.Properties.Count > 0))
			.OrderBy(g => g.LevelId)
			.Select(g => new ConfigurationPropertyGroupViewModel(g, lockService, uIManager))
			.Where(gVM => gVM.PropertyGroupViewModels.Count > 0 || gVM.PropertyViewModels.Count > 0).ToList();

		// Subscribing here lets validation results and edits from any depth bubble up to the root.
		PropertyGroupViewModels.ForEach(item =>
		{
			item.ValidationChanged += ValidationEventHandler;
			item.ConfigurationPropertyChangedEvent += ConfigurationPropertyChanged;
		});

		foreach (Property configurationProperty in configurationGroup.Properties.Values.OrderBy(p => p.ItemId))
		{
			// Read-only properties get display view models with no validation or change
			// subscriptions, so they never affect Error or ConfigurationChanged.
			if (configurationProperty.ReadOnly)
			{
				if (configurationProperty.Type == ConfigurationValueType.ConfigurationValueType_Bool)
				{
					PropertyViewModels.Add(new PropertyReadOnlyBooleanViewModel(configurationProperty));
				}
				else
				{
					PropertyViewModels.Add(new PropertyReadOnlyViewModel(configurationProperty));
				}
			}
			else
			{
				PropertyViewModelBase viewModel;
				switch (configurationProperty.Type)
				{
					case ConfigurationValueType.ConfigurationValueType_Unsigned_Char:
					case ConfigurationValueType.ConfigurationValueType_Unsigned_Short:
					case ConfigurationValueType.ConfigurationValueType_Unsigned_Int:
					case ConfigurationValueType.ConfigurationValueType_Signed_Continuous_Timer:
					case ConfigurationValueType.ConfigurationValueType_Signed_Period:
						viewModel = new PropertyIntViewModel(configurationProperty);
						// Only the integer-like editors and the master card editor report
						// validation; boolean, pin collection and plain string editors are not
						// subscribed.
						viewModel.ValidationChanged += ValidationEventHandler;
						break;

					case ConfigurationValueType.ConfigurationValueType_Bool:
						viewModel = new PropertyBooleanViewModel(configurationProperty);
						break;

					case ConfigurationValueType.ConfigurationValueType_Pin_Collection:
						viewModel = new PropertyCollectionViewModel(configurationProperty);
						break;
					default:
					{
						// The master card editor is used only when this group's own id matches the
						// master cards group by content; other types fall back to a string editor.
						if (GroupId.SequenceEqual(SpecialProperties.MasterCardsGroupId))
						{
							viewModel = new PropertyMasterCardViewModel(configurationProperty, lockService, uIManager);
							viewModel.ValidationChanged += ValidationEventHandler;
						}
						else
						{
							viewModel = new PropertyStringViewModel(configurationProperty);
						}
						break;
					}
				}

				// Every editable property forwards its changes through
				// ConfigurationPropertyChangedEvent, with the property view model as sender.
				viewModel.PropertyChanged += ConfigurationPropertyChanged;
				PropertyViewModels.Add(viewModel);
			}
		}
	}

	/// <summary>
	/// Gets the configuration of a specific group id.
	/// </summary>
	/// <param name="groupId">The group id to find.</param>
	/// <returns>The configuration of the given group id.</returns>
	public ConfigurationPropertyGroupViewModel GetConfiguration(int[] groupId)
	{
		return GetConfigurationRecursive(this, groupId);
	}

	/// <summary>
	/// Revalidate this instance of the configuration and all of its children
	/// </summary>
	public void Revalidate()
	{
		foreach (ConfigurationPropertyGroupViewModel configurationGroup in PropertyGroupViewModels)
		{
			configurationGroup.Revalidate();
		}

		foreach (PropertyViewModelBase configurationProperty in PropertyViewModels)
		{
			configurationProperty.Revalidate();
		}
	}

	/// <summary>
	/// Recursively looks for the configuration of a specific group id.
	/// </summary>
	/// <param name="configuration">The configuration to search in.</param>
	/// <param name="groupId">The group id of to find.</param>
	/// <returns>The configuration if the given group id was found, null if not.</returns>
	protected ConfigurationPropertyGroupViewModel GetConfigurationRecursive(ConfigurationPropertyGroupViewModel configuration, int[] groupId)
	{
		// Pre-order depth-first search: this node is checked first by array contents, then each
		// child in order, and the first match wins; null means no group in this subtree has that
		// id.
		if (groupId.SequenceEqual(configuration.GroupId))
		{
			return configuration;
		}

		foreach (ConfigurationPropertyGroupViewModel subConfiguration in configuration.PropertyGroupViewModels)
		{
			ConfigurationPropertyGroupViewModel subConfigurationViewModel = GetConfigurationRecursive(subConfiguration, groupId);
			if (subConfigurationViewModel != null)
			{
				return subConfigurationViewModel;
			}
		}
		return null;
	}

	/// <summary>
	/// Handles the validation changed event to update the local error variable.
	/// </summary>
	/// <param name="o">The object sending the event.</param>
	/// <param name="arg">The event arg containing the group id and if an error occured.</param>
	protected void ValidationEventHandler(object o, ValidationEventArg arg)
	{
		// The count before and after decides whether anything propagates. With one stored error,
		// an event for that key with Error false removes it, so the count goes from 1 to 0, Error
		// becomes false and the event is passed up. An event for a stored key with Error true only
		// replaces the message, so the count stays 1 and nothing is passed up.
		int initialErrorNumber = _errors.Count;

		if (_errors.ContainsKey(arg.GroupId))
		{
			_errors.Remove(arg.GroupId);
			if (arg.Error)
			{
				_errors.Add(arg.GroupId, arg.Message);
			}
		}
		else if (arg.Error)
		{
			_errors.Add(arg.GroupId, arg.Message);
		}

		if (_errors.Count != initialErrorNumber)
		{
			Error = _errors.Count != 0;
				
			// The child's event argument is forwarded unchanged, so the parent stores errors under
			// the originating GroupId rather than this group's.
			ValidationChanged?.Invoke(this, arg);
		}

		#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
		// This notification is raised on every call, even when the error count did not change.
		OnPropertyChanged(nameof(ValidationEventHandler));
		#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
	}


	private void ConfigurationPropertyChanged(object sender, EventArgs e)
	{
		// The original sender is kept, so handlers at the root see the property view model that
		// changed, not the group.
		ConfigurationPropertyChangedEvent?.Invoke(sender, e);
	}
}

public class ConfigurationViewModel : ConfigurationPropertyGroupViewModel
{
	private LockConfiguration _configuration;

	public PersonalLockerCardsDeck Cards {get;set;}
	
	public int LockType => _configuration.LockType;

	public string ConfigurationDescription 
	{ 
		get => _configuration.ConfigurationDescription; 
		set
		{
			if (_configuration.ConfigurationDescription != value)
			{
				_configuration.ConfigurationDescription = value;
				OnPropertyChanged();
			}
		}
	}

	/// <summary>
	/// Starts true, so a freshly built configuration counts as changed until outside code sets it
	/// to false.
	/// </summary>
	private bool _configurationChanged = true;

	public bool ConfigurationChanged
	{
		get => _configurationChanged;
		set
		{
			if (value != ConfigurationChanged)
			{
				_configurationChanged = value;
				this.OnPropertyChanged("ConfigurationChanged");
			}
		}
	}

	public ConfigurationViewModel(LockConfiguration configuration, EcoLockService lockService, IUIManager uIManager, PersonalLockerCardsDeck cards = null) : base(configuration, lockService, uIManager)
	{
		// Any edit forwarded from any depth of the tree sets ConfigurationChanged back to true.
		ConfigurationPropertyChangedEvent += ConfigurationChangedEventHandler;

		_configuration = configuration;

		Cards = cards;
	}

	public LockConfiguration GetConfiguration()
	{
		return _configuration;
	}

	private void ConfigurationChangedEventHandler(object sender, EventArgs e)
	{
		ConfigurationChanged = true;
	}
}
