using LORRIVEX.EcoLockConfigurator.Utils;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common;

/// <summary>
/// A firmware file offered for selection. Two entries are equal when they point to the same
/// file, so a selection survives the rebuild of a list.
/// </summary>
public class FirmwareFileViewModel : IComparable<FirmwareFileViewModel>
{
    /// <summary>
    /// "&lt;version&gt;", "&lt;lock type&gt; | &lt;version&gt;" or, for a file chosen by hand, its path.
    /// </summary>
    public string Name { get; set; }

    public string FirmwareFilePath { get; set; }

    /// <summary>
    /// Orders by the text before the last '|' (the lock type), then the newest version first.
    /// </summary>
    public int CompareTo(FirmwareFileViewModel other)
    {
        string name = Name ?? "", otherName = other.Name ?? "";
        int split = name.LastIndexOf('|'), otherSplit = otherName.LastIndexOf('|');
        int byType = string.Compare(name[..(split + 1)], otherName[..(otherSplit + 1)], StringComparison.Ordinal);
        return byType != 0 ? byType : VersionHelper.CompareVersions(otherName[(otherSplit + 1)..].Trim(), name[(split + 1)..].Trim());
    }

    public override bool Equals(object obj) => obj is FirmwareFileViewModel other && other.FirmwareFilePath == FirmwareFilePath;

    public override int GetHashCode() => FirmwareFilePath?.GetHashCode() ?? 0;
}
