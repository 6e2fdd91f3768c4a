/*
 * Supplies sample dialog text for the designer; Instance returns a new object on every access.
 */
namespace LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs.DesignTime;

/// <summary>
/// For design time support
/// </summary>
public class MessageBoxDialogDesignModel : InformationDialogViewModel
{
	public static MessageBoxDialogDesignModel Instance => new();

	public MessageBoxDialogDesignModel()
	{
		OkText = "OK";
		Message = "Design time messages are fun :)";
	}
}
