/*
 * Lets the user browse a tree of stored lock configurations folder by folder, open one for
 * editing, save the configuration being edited, and create, rename, delete and drag-move folders
 * and configurations. Folder contents come from PersistenceManager. After each change the class
 * reloads the current folder by its id and replaces CurrentFolder with a fresh
 * ConfigurationFolderViewModel rather than patching the old one. Opened and renamed configurations
 * are announced through the messenger under the "globalConfigViewUpdate" token. The same channel
 * tells this class which configuration is being edited, and that is what the save command writes.
 * FolderPath holds the breadcrumb from the root to the current folder.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.Messaging;
using LORRIVEX.EcoLockConfigurator.Messaging.Messages;
using LORRIVEX.EcoLockConfigurator.Persistence;
using LORRIVEX.EcoLockConfigurator.Persistence.Entities;
using LORRIVEX.EcoLockConfigurator.ViewModel.Common;
using LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationExplorer;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace LORRIVEX.EcoLockConfigurator.ViewModel
{
    /// <summary>
    /// As the GongSolutions drop target for the explorer list, it receives DragOver and Drop, so
    /// items can be moved into a folder or, through the return entry, into the parent folder.
    /// </summary>
    public class ConfigurationsViewModel : ViewModelBase, INavigationEntry, IDropTarget
    {
        #region private fields
        private IMessenger _messenger;
        private readonly ILogger<ConfigurationsViewModel> _logger;
        private readonly IUIManager _uIManager;
        private readonly PersistenceManager _persistenceManager;
        private readonly EcoLockService _lockService;

        private ConfigurationFolderViewModel _rootFolder;
        /// <summary>
        /// Folder whose children are shown. It is null if loading the root failed in the
        /// constructor, and that keeps the save and new-folder commands disabled.
        /// </summary>
        private ConfigurationFolderViewModel _currentFolder;

        /// <summary>
        /// Configuration being edited elsewhere, set only from New messages on the global channel;
        /// the save command stays disabled while it is null.
        /// </summary>
        private ConfigurationViewModel _currentConfiguration;

        private RelayCommand _loadConfigCommand;
        private RelayCommand _writeConfigsCommand;
        private RelayCommand _createNewFolderCommand;
        private ICommand _itemPressedCommand;
        private RelayCommand _renameActionCommand;
        private RelayCommand _deleteItemCommand;
        #endregion

        #region interface implementations for INavigationEntry
        public string NavigationName => "Configurations";

        public string FaIconName => "Solid_Cog";
        #endregion

        #region commands
        public ICommand LoadConfigCommand { get { return _loadConfigCommand; } }
        public ICommand WriteConfigsCommand { get { return _writeConfigsCommand; } }
        public ICommand CreateNewFolderCommand { get { return _createNewFolderCommand; } }
        public ICommand ItemPressedCommand { get { return _itemPressedCommand; } }
        public ICommand RenameActionCommand { get { return _renameActionCommand; } }
        public ICommand DeleteItemCommand { get { return _deleteItemCommand; } }
        #endregion

        public ConfigurationFolderViewModel RootFolder
        {
            get => _rootFolder;
            set
            {
                if(_rootFolder != value)
                {
                    _rootFolder = value;
                    OnPropertyChanged(nameof(RootFolder));
                }
            }
        }
        public ConfigurationFolderViewModel CurrentFolder
        {
            get => _currentFolder;
            set
            {
                if(_currentFolder != value)
                {
                    _currentFolder = value;
                    OnPropertyChanged(nameof(CurrentFolder));
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; LoadConfig reads it rather than a
        /// command parameter, and proceeds only when it holds a ConfigurationContainerViewModel.
        /// </summary>
        public IExplorerItemViewModel CurrentSelectedListItem { get; set; }

        /// <summary>
        /// Breadcrumb from the root to the current folder; ItemPressed appends to it when
        /// descending and trims it when going back.
        /// </summary>
        public ObservableCollection<ConfigurationFolderViewModel> FolderPath { get; } = new ObservableCollection<ConfigurationFolderViewModel>();

        public ConfigurationsViewModel(ILogger<ConfigurationsViewModel> logger,
                                       IMessenger messenger,
                                       PersistenceManager persistenceManager,
                                       IUIManager uIManager,
                                       EcoLockService lockService)
        {
            _logger = logger;
            _uIManager = uIManager;
            _lockService = lockService;

            _messenger = messenger;
            // Registered under the same token that LoadConfig and RenameAction send on; the
            // receiver keeps only New messages as the configuration to save.
            _messenger.Register<ConfigurationUpdateMessage>(this, ConfigurationUpdateMessageReceiver, "globalConfigViewUpdate");

            _persistenceManager = persistenceManager;

            // link commands
            _loadConfigCommand = new RelayCommand(_ => LoadConfig(),
                                                    _ => CurrentSelectedListItem is ConfigurationContainerViewModel);
            // Saving needs both a configuration being edited and a loaded folder to save into.
            _writeConfigsCommand = new RelayCommand(_ => SaveCurrentConfiguration(),
                                                    _ => (_currentConfiguration != null) && (CurrentFolder?.Folder != null));
            _createNewFolderCommand = new RelayCommand(_ => CreateNewFolder(),
                                                    _ => CurrentFolder?.Folder != null);
            // These three take the clicked item as the command parameter and have no CanExecute,
            // so the methods themselves ignore parameters of any other type.
            _itemPressedCommand = new RelayCommand(
                (x) => ItemPressed(x));
            _renameActionCommand = new RelayCommand(
                (x) => RenameAction(x));
            _deleteItemCommand = new RelayCommand(
                (x) => DeleteItem(x));

            try
            {
                // Folder id 1 is loaded as the tree root. If this throws, the error is only
                // logged, CurrentFolder and RootFolder stay null and FolderPath stays empty.
                CurrentFolder = new ConfigurationFolderViewModel(_persistenceManager.LoadFolder(1), this);

                RootFolder = CurrentFolder;
                FolderPath.Add(CurrentFolder);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Was not able to open/load root folder from database file");
            }
        }

        #region public functions
        #endregion

        #region private functions

        #region callback functions
        private void ConfigurationUpdateMessageReceiver(ConfigurationUpdateMessage msg)
        {
            // A rename carries the stored configuration, not the one being edited.
            if (msg.Type == ConfigurationUpdateMessageType.New)
            {
                _currentConfiguration = msg.Configuration;
            }
        }
        #endregion

        #region command binding functions
        /// <summary>
        /// Opens the selected configuration for editing. It rejects the configuration if a lock is
        /// connected and its LockType differs. Otherwise it broadcasts a new ConfigurationViewModel
        /// and switches to the UI manager's LastNavigationItem. With no lock connected, no type
        /// check is made.
        /// </summary>
        private void LoadConfig()
        {
            if(CurrentSelectedListItem is ConfigurationContainerViewModel ecoLockConfigModel)
            {
                if(_lockService.CurrentEcoLock != null && _lockService.CurrentEcoLock.LockType != ecoLockConfigModel.LockType)
                {
                    _ = _uIManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "Configuration mismatch",
                        Message = $"The selected configuration does not match with the connected lock " +
                        $"({EcoLockTypeConverter.GetDescriptionFromInt(_lockService.CurrentEcoLock.LockType)})",
                        OkText = "OK"
                    });

                    return;
                }

                // The view model is built on Clone() of the stored configuration rather than on
                // the stored instance. ConfigurationChanged starts false because nothing has been
                // edited yet.
                ConfigurationUpdateMessage msg = new ConfigurationUpdateMessage(new ConfigurationViewModel(ecoLockConfigModel.ConfigContainer.Configuration.Clone(), _lockService, _uIManager)
                {
                    ConfigurationChanged = false,
                });
                _messenger.Send(msg, "globalConfigViewUpdate");
                _uIManager.SwitchNavigationItem(_uIManager.LastNavigationItem);
            }
            else
            {
                _ = _uIManager.ShowMessage(new InformationDialogViewModel
                {
                    Title = "Wrong selection",
                    Message = "Please select a configuration",
                    OkText = "OK"
                });
            }
        }

        /// <summary>
        /// A configuration entry is opened through LoadConfig, which works on
        /// CurrentSelectedListItem and not on this parameter. A folder entry is entered, and the
        /// return entry goes back to the folder it references.
        /// </summary>
        private void ItemPressed(object item)
        {
            if(item is ConfigurationContainerViewModel)
            {
                LoadConfig();
                return;
            }

            if(item is ConfigurationFolderViewModel folderModel)
            {
                // The folder is reloaded from storage rather than taken from the clicked view
                // model. Its Parent is replaced by a full load, so Drop can use
                // CurrentFolder.Folder.Parent as the target when something is dropped on the
                // return entry.
                ConfigurationFolder folder = _persistenceManager.LoadFolder(folderModel.Folder.Id);

                if(folder.Parent != null)
                {
                    folder.Parent = _persistenceManager.LoadFolder(folder.Parent.Id);
                }

                CurrentFolder = new ConfigurationFolderViewModel(folder, this);

                // CurrentFolder is a new instance, so IndexOf depends on the view model's
                // equality. Example: with path [Root, A, B], pressing A gives index 1 and removes
                // index 2, leaving [Root, A]; entering a child C of B gives -1 and appends C.
                int index = FolderPath.IndexOf(CurrentFolder);
                if(index < 0)
                {
                    FolderPath.Add(CurrentFolder);
                }
                else
                {
                    for(int i = FolderPath.Count - 1; i > index; i--)
                    {
                        FolderPath.RemoveAt(i);
                    }
                }
            }
            else if(item is ReturnViewModel returnModel)
            {
                // Going up trims the path after the referenced folder; e.g. [Root, A, B] returning
                // to A leaves [Root, A].
                CurrentFolder = new ConfigurationFolderViewModel(_persistenceManager.LoadFolder(returnModel.Folder.Id), this);
                int index = FolderPath.IndexOf(CurrentFolder);
                for(int i = FolderPath.Count - 1; i > index; i--)
                {
                    FolderPath.RemoveAt(i);
                }
                // Raised explicitly because the setter notifies only when the new view model
                // differs from the old one.
                OnPropertyChanged(nameof(CurrentFolder));
            }
        }

        /// <summary>
        /// Proposes a unique default name, then asks for the final name in a dialog whose
        /// validation rejects names already used by a child of the current folder. After OK it
        /// inserts the folder under the current one and reloads it. Cancelling or leaving the text
        /// empty changes nothing.
        /// </summary>
        private async void CreateNewFolder()
        {
            int count = 1;
            string inputText = "New Folder";

            // If there is already a folder with the same name, add a number to the text
            while(_currentFolder.Folder.ChildFolders.Exists(x => x.Name.Equals(inputText)))
            {
                // Example: if "New Folder" and "New Folder (1)" both exist, the first pass yields
                // "New Folder (1)". The second pass strips "(1)" and yields "New Folder (2)",
                // which ends the loop.
                inputText = IncreaseDuplicatedNameNumber(inputText, count);
                count++;
            }

            InputDialogViewModel dialog = new InputDialogViewModel
            {
                Title = "Create new Folder",
                Message = "Folder name",
                OkText = "Create",
                InputText = inputText,
                ValidationFunction = value =>
                {
                    if(_currentFolder.Folder.ChildFolders.Exists(x => x.Name.Equals(value)))
                    {
                        return "Folder with this name already exists";
                    }

                    return null;
                }
            };

            await _uIManager.ShowMessage(dialog);
            if(dialog.OkPressed && !string.IsNullOrEmpty(dialog.InputText))
            {
                // The folder is inserted as a child of the current folder's id, and the current
                // folder is then reloaded so the list shows it.
                _persistenceManager.InsertFolder(CurrentFolder.Folder.Id, new ConfigurationFolder
                {
                    Name = dialog.InputText
                });

                CurrentFolder = new ConfigurationFolderViewModel(_persistenceManager.LoadFolder(CurrentFolder.Folder.Id), this);
            }
        }

        /// <summary>
        /// Saves the edited configuration as a new entry in the current folder. Its description is
        /// the proposed name, numbered in the same way as new folders when that name is already
        /// used in the folder.
        /// </summary>
        private async void SaveCurrentConfiguration()
        {
            int count = 1;
            string inputText = _currentConfiguration.ConfigurationDescription;

            // If there is already a configuration with the same name, add a number to the text
            while(_currentFolder.Folder.Configurations.Exists(x => x.Name.Equals(inputText)))
            {
                inputText = IncreaseDuplicatedNameNumber(inputText, count);
                count++;
            }

            InputDialogViewModel dialog = new InputDialogViewModel
            {
                Title = "Save Configuration",
                Message = "Configuration name",
                OkText = "Save",
                InputText = inputText,
                ValidationFunction = value =>
                {
                    if(_currentFolder.Folder.Configurations.Exists(x => x.Name.Equals(value)))
                    {
                        return "Configuration with this name already exists";
                    }

                    return null;
                }
            };

            await _uIManager.ShowMessage(dialog);
            if(dialog.OkPressed && !string.IsNullOrEmpty(dialog.InputText))
            {
                _currentConfiguration.ConfigurationDescription = dialog.InputText;
                // The fresh GUID is assigned to the edited configuration before Clone(), so the
                // stored container is built from a configuration that already holds it, and each
                // save sets a new GUID.
                _currentConfiguration.GetConfiguration().GUID = Guid.NewGuid();
                _persistenceManager.InsertConfiguration(CurrentFolder.Folder.Id, new ConfigurationContainer(_currentConfiguration.GetConfiguration().Clone()));

                // Cleared only after the insert; a cancelled dialog leaves the changed flag as it
                // was.
                _currentConfiguration.ConfigurationChanged = false;

                CurrentFolder = new ConfigurationFolderViewModel(_persistenceManager.LoadFolder(CurrentFolder.Folder.Id), this);
            }
        }

        /// <summary>
        /// An empty folder is deleted at once. A non-empty folder, or any configuration, is deleted
        /// only when the confirmation dialog runs its command. In each case the current folder is
        /// reloaded afterwards.
        /// </summary>
        private void DeleteItem(object item)
        {
            if(item is ConfigurationFolderViewModel folderModel)
            {
                if(folderModel.Folder.ChildFolders.Count > 0 || folderModel.Folder.Configurations.Count > 0)
                {
                    _ = _uIManager.ShowMessage(new ConfirmationDialogViewModel
                    {
                        Title = "Delete Folder",
                        Message = "This folder contains elements. Are you sure that you want to permanently delete the selected element?",
                        AcceptText = "Delete",
                        CancelText = "Cancel",
                        CommandToExecute = new RelayCommand(_ =>
                        {
                            // Runs only once the user accepts; CurrentFolder is read at that
                            // point, so the reload targets whichever folder is current then.
                            _persistenceManager.DeleteFolder(folderModel.Folder.Id);
                            CurrentFolder = new ConfigurationFolderViewModel(_persistenceManager.LoadFolder(CurrentFolder.Folder.Id), this);
                        })
                    });
                }
                else
                {
                    _persistenceManager.DeleteFolder(folderModel.Folder.Id);
                    CurrentFolder = new ConfigurationFolderViewModel(_persistenceManager.LoadFolder(CurrentFolder.Folder.Id), this);
                }
            }
            else if(item is ConfigurationContainerViewModel containerModel)
            {
                _ = _uIManager.ShowMessage(new ConfirmationDialogViewModel
                {
                    Title = "Delete Configuration",
                    Message = "Are you sure that you want to permanently delete the selected configuration?",
                    AcceptText = "Delete",
                    CancelText = "Cancel",
                    CommandToExecute = new RelayCommand(_ =>
                    {
                        _persistenceManager.DeleteConfiguration(containerModel.ConfigContainer.Id);
                        CurrentFolder = new ConfigurationFolderViewModel(_persistenceManager.LoadFolder(CurrentFolder.Folder.Id), this);
                    })
                });
            }
        }

        /// <summary>
        /// Renames a folder or a configuration through a dialog whose validation skips the item's
        /// own Id, so keeping the current name is not reported as a duplicate.
        /// </summary>
        private async void RenameAction(object item)
        {
            if(item is ConfigurationFolderViewModel folderModel)
            {
                InputDialogViewModel dialog = new InputDialogViewModel
                {
                    Title = "Rename Folder",
                    Message = "Folder name",
                    OkText = "Rename",
                    InputText = folderModel.Name,
                    ValidationFunction = value =>
                    {
                        if(_currentFolder.Folder.ChildFolders.Exists(x => folderModel.Folder.Id != x.Id && x.Name.Equals(value)))
                        {
                            return "Folder with this name already exists";
                        }

                        return null;
                    }
                };

                await _uIManager.ShowMessage(dialog);
                if(dialog.OkPressed && !string.IsNullOrEmpty(dialog.InputText))
                {
                    folderModel.Name = dialog.InputText;
                    _persistenceManager.UpdateFolder(folderModel.Folder);
                }
            }
            else if(item is ConfigurationContainerViewModel containerModel)
            {
                InputDialogViewModel dialog = new InputDialogViewModel
                {
                    Title = "Rename Configuration",
                    Message = "Configuration name",
                    OkText = "Rename",
                    InputText = containerModel.Name,
                    ValidationFunction = value =>
                    {
                        if(_currentFolder.Folder.Configurations.Exists(x => containerModel.ConfigContainer.Id != x.Id && x.Name.Equals(value)))
                        {
                            return "Configuration with this name already exists";
                        }

                        return null;
                    }
                };

                await _uIManager.ShowMessage(dialog);
                // An unchanged name skips both the update and the broadcast.
                if(dialog.OkPressed && !string.IsNullOrEmpty(dialog.InputText) && dialog.InputText != containerModel.Name)
                {
                    containerModel.Name = dialog.InputText;
                    _persistenceManager.UpdateConfiguration(containerModel.ConfigContainer);
                    ConfigurationUpdateMessage msg = new ConfigurationUpdateMessage(new ConfigurationViewModel(containerModel.ConfigContainer.Configuration, _lockService, _uIManager)
                    {
                        ConfigurationChanged = false,
                    }, ConfigurationUpdateMessageType.Renamed);

                    _messenger.Send(msg, "globalConfigViewUpdate");
                }
            }
        }
        #endregion

        #endregion

        #region side bar buttons drag and drop
        /// <summary>
        /// Only a folder or the return entry accepts a drop, and only of an explorer item other
        /// than the target itself; in every other case the adorner and effects are left at their
        /// defaults.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if(dropInfo.TargetItem is ConfigurationFolderViewModel
                                      || dropInfo.TargetItem is ReturnViewModel)
            {
                if(dropInfo.Data is IExplorerItemViewModel
                   && dropInfo.TargetItem != dropInfo.Data)
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                    dropInfo.Effects = DragDropEffects.Move;
                }
            }
        }

        /// <summary>
        /// Resolves the target folder: a folder entry gives itself and the return entry gives the
        /// current folder's parent. A null result, such as a null Parent, means nothing happens.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            ConfigurationFolder? targetFolder = null;
            if(dropInfo.TargetItem is ConfigurationFolderViewModel targetFolderModel)
            {
                targetFolder = targetFolderModel.Folder;
            }
            else if(dropInfo.TargetItem is ReturnViewModel)
            {
                targetFolder = CurrentFolder.Folder.Parent;
            }

            if(targetFolder != null)
            {
                if(dropInfo.Data is ConfigurationFolderViewModel sourceFolderModel)
                {
                    try
                    {
                        _logger.LogDebug($"move {sourceFolderModel.Name} to {targetFolder.Name}");
                        // NameAlreadyExistsException from the persistence layer means the target
                        // already holds a folder of that name; the clash is reported and the
                        // current folder is not reloaded.
                        _persistenceManager.MoveFolder(sourceFolderModel.Folder.Id, targetFolder.Id);
                        CurrentFolder = new ConfigurationFolderViewModel(_persistenceManager.LoadFolder(CurrentFolder.Folder.Id), this);
                    }
                    catch(Persistence.Exceptions.NameAlreadyExistsException)
                    {
                        _ = _uIManager.ShowMessage(new InformationDialogViewModel
                        {
                            Title = "Folder already exists",
                            Message = $"Folder  \"{sourceFolderModel.Name}\" already exists in \"{targetFolder.Name}\"",
                            OkText = "OK"
                        });
                    }
                }

                if(dropInfo.Data is ConfigurationContainerViewModel containerModel)
                {
                    try
                    {
                        _logger.LogDebug($"move {containerModel.Name} to {targetFolder.Name}");
                        // Same flow as the folder move, with the clash reported for a
                        // configuration name.
                        _persistenceManager.MoveConfiguration(containerModel.ConfigContainer.Id, targetFolder.Id);
                        CurrentFolder = new ConfigurationFolderViewModel(_persistenceManager.LoadFolder(CurrentFolder.Folder.Id), this);
                    }
                    catch(Persistence.Exceptions.NameAlreadyExistsException)
                    {
                        _ = _uIManager.ShowMessage(new InformationDialogViewModel
                        {
                            Title = "Configuration already exists",
                            Message = $"Configuration  \"{containerModel.Name}\" already exists in \"{targetFolder.Name}\"",
                            OkText = "OK"
                        });
                    }
                }
            }
        }
        #endregion

        #region private functions
        /// <summary>
        /// Replaces a trailing "(n)", whose digits may be empty, with "(index)". A space is added
        /// first when the rest is longer than one character and does not already end in one.
        /// Example: "Config" with 1 gives "Config (1)", and "Config (1)" with 2 gives "Config (2)".
        /// A one-character name gets no space, so "A" gives "A(1)".
        /// </summary>
        private string IncreaseDuplicatedNameNumber(string text, int index)
        {
            Regex regexNumberEnd = new Regex(@"\(\d*\)$");
            Match matchNumberEnd = regexNumberEnd.Match(text);

            if(matchNumberEnd.Success)
            {
                text = text.Remove(matchNumberEnd.Index);
            }

            if(text.Length > 1)
            {
                if(!text[text.Length - 1].Equals(' '))
                {
                    text += " ";
                }
            }

            text += "(" + index.ToString() + ")";

            return text;
        }
        #endregion

        /// <summary>
        /// Sorts the current folder's items in place. The notification is raised by hand because
        /// CurrentFolder still refers to the same instance, and the UI manager's Refresh follows.
        /// </summary>
        internal void StartSorting(string sortValue)
        {
            CurrentFolder.SortItems(sortValue);
            OnPropertyChanged(nameof(CurrentFolder));
            _uIManager.Refresh();
        }
    }
}
