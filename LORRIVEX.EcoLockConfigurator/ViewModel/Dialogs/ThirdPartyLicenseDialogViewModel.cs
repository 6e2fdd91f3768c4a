using LORRIVEX.EcoLockConfigurator.ViewModel.About;
using LORRIVEX.EcoLockConfigurator.Common;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

/// <summary>
/// Maintains a "Third Party Licenses" dialog to show all licenses
/// </summary>
public class ThirdPartyLicenseDialogViewModel : BaseDialogViewModel
{
	public ThirdPartyLicensesViewModel ThirdPartyLicenses { get; set; }

	public string OkText { get; set; }

	/// <summary>
	/// Initializes a new <see cref="ThirdPartyLicenseDialogViewModel"/>
	/// </summary>
	/// <param name="thirdPartyLicenses">The licenses that are to be shown in the third-party licenses table of the dialog.</param>
	public ThirdPartyLicenseDialogViewModel(ThirdPartyLicensesViewModel thirdPartyLicenses)
	{
		// The licence list is shown exactly as passed in.
		ThirdPartyLicenses = thirdPartyLicenses;
	}
}
