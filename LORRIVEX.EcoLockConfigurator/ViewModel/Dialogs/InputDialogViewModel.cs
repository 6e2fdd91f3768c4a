/*
 * Backs a text input dialog whose validation is a caller-supplied function, which receives the
 * trimmed text and returns an error message, or null when the input is acceptable.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using LORRIVEX.EcoLockConfigurator.Common;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

/// <summary>
/// Maintains "input" dialog
/// </summary>
public class InputDialogViewModel : BaseDialogViewModel, IDataErrorInfo
{
	private string _inputText;
	
	public string Message { get; set; }

	public string InputText
	{
		get => _inputText;
		set
		{
			_inputText = value;
			OnPropertyChanged();
			OnPropertyChanged(nameof(Error));
		}
	}

	public bool OkPressed { get; private set; }
	
	public string OkText { get; set; }

	public ICommand ExecuteCommand { get; }

	public Func<string, string> ValidationFunction { get; set; }

	/// <summary>
	/// Initializes a new <see cref="InputDialogViewModel"/>
	/// </summary>
	public InputDialogViewModel()
	{
		// Enabled while Error is null or empty, so with no ValidationFunction set any input is
		// accepted.
		ExecuteCommand = new RelayCommand(_ => Execute(), _ => string.IsNullOrEmpty(Error));
	}

	private void Execute()
	{
		// The stored text is trimmed and OkPressed is set before closing, so the caller reads the
		// final value afterwards.
		InputText = InputText?.Trim();
		OkPressed = true;
		
		CloseDialog();
	}
	
	private string Validate()
	{
		return ValidationFunction?.Invoke(InputText?.Trim());
	}

	#region IDataErrorInfo
    
	public string this[string columnName] => Validate();

	public string Error => Validate();

	#endregion
}
