using Prefab.Core.Models;

namespace Prefab.Core.Placeholders;

public static class AddressPlaceholders
{
    /// <summary>What an address question asks about; a question that names no parts asks the default ones.</summary>
    public static IReadOnlyList<AddressPart> AskedAddressParts(this TemplateVariable variable)
    {
        var names = variable.AddressParts;
        // A null list means the question predates part choice, so it gets the default parts.
        if (names is null) // Every question that existed before the choice did.
        {
            return PostalAddress.DefaultParts;
        }
        // Parts come back in PartWords order whatever order the names are stored in, and unknown
        // names are dropped.
        return [.. PostalAddress.PartWords.Where(part => names.Contains(part.Word)).Select(part => part.Part)];
    }

    /// <summary>Whether an address question asks for the country.</summary>
    public static bool WritesAddressCountry(this TemplateVariable variable) => variable.AskedAddressParts().Contains(AddressPart.Country);
}
