// Stands in for the FontAwesome5 WPF icon library and holds only the members the app uses: the
// icon names the EcoLock Configurator uses.
namespace FontAwesome5
{
    public enum EFontAwesomeIcon
    {
        None,
        Solid_Play,
        Solid_Cog,
        Solid_Unlock,
        Solid_PasteSolid,
        Solid_TurnDownSolid,
        Duotone_Folder
    }
}
