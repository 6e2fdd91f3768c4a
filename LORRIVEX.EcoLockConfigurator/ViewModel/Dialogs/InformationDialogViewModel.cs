namespace LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

/// <summary>
/// Maintains a "confirmation" dialog (a text layer).
/// </summary>
public class InformationDialogViewModel : BaseDialogViewModel
{
	public string Message { get; set; }

	public string OkText { get; set; }
}
