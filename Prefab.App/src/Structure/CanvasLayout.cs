namespace Prefab.App.Structure;

/// <summary>One laid-out row: its top edge and the two indents that frame it.</summary>
/// <param name="Id">The node's identifier.</param>
/// <param name="Top">The top of its slot.</param>
/// <param name="SlotLeft">Its depth indent.</param>
/// <param name="CardLeft">The left edge of its card, after the connector gap.</param>
/// <param name="CardRight">The right edge of its card.</param>
public readonly record struct CanvasRowPlace(Guid Id, double Top, double SlotLeft, double CardLeft, double CardRight)
{
    /// <summary>The row's vertical centre, where its connector lines run.</summary>
    public double Middle(double scale) => Top + CanvasMetrics.CardHeight * scale / 2;
}

/// <summary>How to centre the canvas, or leave it be.</summary>
/// <param name="Fit">Whether the zoom must change; otherwise only <paramref name="Dx"/> and <paramref name="Dy"/> apply.</param>
/// <param name="Dx">The shift across.</param>
/// <param name="Dy">The shift down.</param>
public readonly record struct CanvasViewFix(bool Fit, double Dx, double Dy)
{
    /// <summary>Whether there is nothing to do: no zoom change and a shift of half a pixel at most.</summary>
    public bool IsNothing => !Fit && Math.Abs(Dx) <= 0.5 && Math.Abs(Dy) <= 0.5;
}

/// <summary>
/// The tree drawn as a mind map: each row's rendered width, so a card can hang at exactly the
/// width its own text requires instead of one padded out to the widest in the whole tree,
/// and the lines joining a row to its children.
/// </summary>
public sealed class CanvasLayout
{
    private CanvasLayout(IReadOnlyList<CanvasRowPlace> rows, IReadOnlyList<CanvasLine> lines, double width, double height)
    {
        Rows = rows;
        Lines = lines;
        Width = width;
        Height = height;
    }

    /// <summary>Every row, in tree order.</summary>
    public IReadOnlyList<CanvasRowPlace> Rows { get; }

    /// <summary>The lines that hang one row from its parent.</summary>
    public IReadOnlyList<CanvasLine> Lines { get; }

    /// <summary>The width of the laid-out tree, at the current zoom.</summary>
    public double Width { get; }

    /// <summary>The height of the laid-out tree, at the current zoom.</summary>
    public double Height { get; }

    /// <summary>Where the first row's slot sits, below the canvas's top edge.</summary>
    public static double FirstRowTop(double scale) => 32 * scale;

    /// <summary>Where a row's slot begins, for its <paramref name="depth"/> in the tree.</summary>
    public static double SlotStart(int depth, double scale)
        => (16 + depth * CanvasMetrics.RowIndent) * scale;

    /// <summary>
    /// Where a row's parent connector ends: a little past the start of its slot, and less far
    /// for a row that has a disclosure control.
    /// </summary>
    private static double ConnectorEnd(FlatNode row, double scale)
        => SlotStart(row.Depth, scale) + (row.HasDisclosure ? 3 : 7.5) * scale;

    /// <summary>Lays the rows out: a card hangs at the indent its own depth earns.</summary>
    public static CanvasLayout Build(IReadOnlyList<FlatNode> rows, double scale)
    {
        // Each place is added at the same index as its row, so the connector pass can read
        // places[index] for rows[index]; Connect must run only after this list is full.
        var places = new List<CanvasRowPlace>(rows.Count);
        var lines = new List<CanvasLine>();

        // Hangs a spine off, then one connector into each child. Every child re-queries the whole
        // tree for its parent, so a wide tree is laid out in quadratic time. The spine runs from
        // its top down to the middle of the last child.
        void Connect(Guid? parentId, double spineLeft, double top)
        {
            double? lastChildMiddle = null;
            for (var index = 0; index < rows.Count; index++)
            {
                if (rows[index].ParentId == parentId)
                {
                    // The connector runs along the middle of the child's slot, from the spine
                    // to the child's connector end.
                    var middle = places[index].Middle(scale);
                    lines.Add(new CanvasLine(spineLeft, middle,
                        ConnectorEnd(rows[index], scale), middle));
                    lastChildMiddle = middle;
                }
            }

            if (lastChildMiddle is double bottom)
            {
                lines.Add(new CanvasLine(spineLeft, top, spineLeft, bottom));
            }
        }

        // Slots are 40 units apart but a card is 36 tall, so 4 units of space separate neighbours;
        // at scale 1 the third row's top is 32 + 2 × 40 = 112.
        var slotPitch = 40 * scale;

        // Every card, not just the children, hangs right after the connector to its own parent:
        // that is what makes this a mind map of the tree rather than a list with lines on it.
        var connectorGap = CanvasMetrics.DisclosureSlot * scale;

        var maxRight = 0.0;
        for (var rowIndex = 0; rowIndex < rows.Count; rowIndex++)
        {
            var row = rows[rowIndex];
            var slotStart = SlotStart(row.Depth, scale);
            var cardLeft = slotStart + connectorGap;
            var cardRight = cardLeft + row.CardWidth * scale;
            places.Add(new CanvasRowPlace(row.Id, FirstRowTop(scale) + rowIndex * slotPitch, slotStart, cardLeft, cardRight));
            maxRight = Math.Max(maxRight, cardRight);
        }

        // Half of a 20-unit disclosure control: at scale 1 the root spine starts 10 + 7 = 17 below
        // the canvas top, at x 5.5.
        var centreX = CanvasMetrics.DisclosureSlot * scale / 2;
        Connect(null, CanvasMetrics.OriginLineX * scale, centreX + CanvasMetrics.LineDrop * scale);

        // An expanded row's children hang from a spine below its own disclosure control.
        for (var rowIndex = 0; rowIndex < rows.Count; rowIndex++)
        {
            var row = rows[rowIndex];
            if (row.HasDisclosure && row.IsExpanded)
            {
                // A child spine runs down from 7 units below the parent's middle, at the
                // horizontal centre of its disclosure control; with depth 1 at scale 1 that is x
                // 44 + 10 = 54.
                Connect(row.Id, places[rowIndex].SlotLeft + CanvasMetrics.DisclosureSlot * scale / 2,
                    places[rowIndex].Middle(scale) + CanvasMetrics.LineDrop * scale);
            }
        }

        // An empty tree still reports 20 units of height rather than zero.
        var height = rows.Count > 0 ? places[^1].Top + CanvasMetrics.CardHeight * scale : 20 * scale;

        return new CanvasLayout(places, lines, maxRight, height);
    }

    /// <summary>
    /// The zoom at which the whole tree fits the viewport, never below 0.5 and never above 1.
    /// </summary>
    public static double FitScale(double width, double height, double scale, double canvasWidth, double canvasHeight)
    {
        // Leaves 48 on each side; the height also gives up 120 more. The floors of 1 keep the
        // division finite for a tiny viewport or an empty tree.
        var widthFit = Math.Max(canvasWidth - 2 * CanvasMetrics.FitMargin, 1) / Math.Max(width, 1);
        var heightFit = Math.Max(canvasHeight - 2 * CanvasMetrics.FitMargin - 120, 1) / Math.Max(height, 1);
        // Because width and height were measured at the current scale, multiplying gives the
        // absolute zoom; e.g. at scale 1 a 2000-wide tree in a 1096-wide canvas gives 0.5.
        return Math.Min(Math.Max(scale * Math.Min(widthFit, heightFit), CanvasMetrics.MinimumScale), 1);
    }

    /// <summary>
    /// Where to scroll so a document the size of the tree, at <paramref name="scale"/> and
    /// with <paramref name="width"/> by <paramref name="height"/>, is centred in a viewport
    /// <paramref name="canvasWidth"/> by <paramref name="canvasHeight"/>.
    /// </summary>
    public static (double Left, double Top) CentreOffset(
        double width, double height, double scale, double canvasWidth, double canvasHeight)
    {
        var padding = CanvasMetrics.Padding * scale;
        // The 60 taken from the height is the canvas bar's height, so centring happens in the area
        // above the bar. A tree wider than the viewport gets a negative offset.
        return ((canvasWidth - width) / 2 - padding, (canvasHeight - CanvasMetrics.ToolbarAllowance - height) / 2 - padding);
    }

    /// <summary>
    /// Works out the shift that brings a rectangle into view; a rectangle bigger than the
    /// viewport is anchored to its top-left corner rather than bounced between its own two
    /// edges. The canvas bar covers the bottom of its own area, so its bottom margin is wider
    /// than the others by exactly as much as the bar is tall.
    /// </summary>
    /// <param name="mayZoom">Whether a rectangle too big for the viewport may ask for a change
    /// of zoom rather than only a scroll.</param>
    public static CanvasViewFix KeepInView(
        double left, double top, double width, double height, double canvasWidth, double canvasHeight, bool mayZoom)
    {
        static double Shift(double low, double high, double areaLow, double areaHigh)
        {
            // When the span is larger than the area, its low edge is always aligned with the
            // area's low edge, so repeated calls do not flip between edges.
            if (high - low > areaHigh - areaLow)
            {
                return areaLow - low;
            }

            if (low < areaLow)
            {
                return areaLow - low;
            }

            if (high > areaHigh)
            {
                return areaHigh - high;
            }

            return 0;
        }

        var x = CanvasMetrics.ViewMargin;
        var y = CanvasMetrics.ViewMargin;
        var right = canvasWidth - CanvasMetrics.ViewMargin;
        // The 60 extra is the canvas bar covering the bottom of the area.
        var bottom = canvasHeight - CanvasMetrics.ViewMargin - CanvasMetrics.ToolbarAllowance;
        // A viewport narrower or shorter than its own margins has no room, so nothing is asked
        // for.
        if (right <= x || bottom <= y)
        {
            return default;
        }

        var bottomEdge = top + height;
        var rightEdge = left + width;
        // Already inside the margins on all four sides: no shift.
        if (left >= x && top >= y && rightEdge <= right && bottomEdge <= bottom)
        {
            return default;
        }

        var fits = width <= right - x && height <= bottom - y;
        if (!fits && mayZoom)
        {
            // Too big for the viewport, so what it needs is not a shift but a smaller drawing:
            // shrink it, and let the next layout pass find it a place.
            return new CanvasViewFix(Fit: true, Dx: 0, Dy: 0);
        }

        // Too big to fit but still partly visible: leave the scroll where the user put it.
        var fullyOffHorizontally = left >= right || rightEdge <= x;
        // A rectangle too big to fit is only moved when it lies wholly outside the area on at
        // least one axis.
        var fullyOffVertically = top >= bottom || bottomEdge <= y;
        if (!fits && !fullyOffHorizontally && !fullyOffVertically)
        {
            // Partly visible and too big: the scroll stays where the user put it.
            return default;
        }

        // Shift it into the room; one too big for it is aligned with the room's top-left.
        return new CanvasViewFix(
            Fit: false,
            Dx: Shift(left, rightEdge, x, right),
            Dy: Shift(top, bottomEdge, y, bottom));
    }

    /// <summary>Clamps a zoom the user asked for into the allowed range.</summary>
    public static double Clamp(double scale) => Math.Clamp(scale, CanvasMetrics.MinimumScale, CanvasMetrics.MaximumScale);
}
