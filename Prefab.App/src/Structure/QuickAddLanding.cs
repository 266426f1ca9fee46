using Prefab.Core.Models;

namespace Prefab.App.Structure
{
    /// <summary>
    /// Where quick-add lands and how that is worded: into the landing folder, or at the top level
    /// when there is none.
    /// </summary>
    public static class QuickAddLanding
    {
        /// <summary>What to call the landing folder — its own name.</summary>
        public static string? FolderName(StructureModel model) => model.LandingFolder?.Name;

        /// <summary>Where it lands, as a fragment placed after an action.</summary>
        public static string Caption(string? folder) => folder is null
            ? "at the top level"
            : "into " + folder;

        /// <summary>What a plus's tooltip says it does.</summary>
        public static string Help(string nodeName, string? folder) => folder is null
            ? "Add " + nodeName + " at the top level"
            : "Add " + nodeName + " inside “" + folder + "”";
    }
}
