namespace Prefab.App.Structure;

/// <summary>Every measurement the diagram is drawn with, named in one place, because the same
///          number shows up in the card, the header, the line drawn to it, and the tab stop that
///          reaches it; those have to agree, and they only do if they all read the same constant.</summary>
public static class CanvasMetrics
{
    /// <summary>How far each level steps in, so the tree reads as a tree rather than a list.</summary>
    public const double RowIndent = 28;

    /// <summary>
    /// Vertical space between consecutive rows of the tree.
    /// </summary>
    public const double RowGap = 4;

    /// <summary>The slot the expander chevron sits in; a leaf row keeps the width its siblings lost
    ///          to theirs, so every row's icon lines up and a leaf does not vanish.</summary>
    public const double DisclosureSlot = 20;

    /// <summary>The height of a card, and so of every line touching one.</summary>
    public const double CardHeight = 36;

    /// <summary>
    /// How far the origin grip sits in from the diagram's edge.
    /// </summary>
    public const double OriginInset = 16;

    /// <summary>
    /// Empty space kept around the whole diagram.
    /// </summary>
    public const double Padding = 40;

    /// <summary>
    /// Height of the origin grip; with OriginGap it sets where the first card starts below it.
    /// </summary>
    public const double OriginHeight = 20;

    public const double OriginGap = 8;

    /// <summary>Horizontal centre of the short stub rising from the origin's grip to its card.</summary>
    public const double OriginLineX = 5.5;

    /// <summary>How far below the horizontal rule a vertical joint sits rather than on it.</summary>
    public const double LineDrop = 7;

    /// <summary>
    /// Corner radius of a card; SmallRadius and PillRadius are the smaller counterparts for
    /// controls and pills inside it.
    /// </summary>
    public const double CardRadius = 8;

    /// <summary>
    /// Space between a card's left edge and its content.
    /// </summary>
    public const double CardLeading = 11;

    /// <summary>
    /// Space between a card's content and its right edge.
    /// </summary>
    public const double CardTrailing = 10;

    /// <summary>
    /// Space between items laid side by side inside a card.
    /// </summary>
    public const double CardGap = 8;

    /// <summary>The frame the action glyph sits in; fixed so every card's text starts at the same
    ///          x whether or not that action has an icon.</summary>
    public const double GlyphFrame = 18;
    /// <summary>
    /// The glyph is smaller than its 18 frame, so it sits centred with a margin on each side.
    /// </summary>
    public const double GlyphSize = 15;

    /// <summary>
    /// NameSize, CaptionSize and ChevronSize are the type and glyph sizes used on cards.
    /// </summary>
    public const double NameSize = 13;
    public const double CaptionSize = 11;
    public const double ChevronSize = 11;

    /// <summary>
    /// DotSize, TagDotSize and WarningSize are the sizes of the small status marks on cards.
    /// </summary>
    public const double DotSize = 5;
    public const double TagDotSize = 7;
    public const double WarningSize = 12;

    /// <summary>The add-child affordance at the foot of each expanded item.</summary>
    public const double AddSize = 20;

    /// <summary>The height of the "3 steps" badge and the tagger pill.</summary>
    public const double BadgeHeight = 18;
    /// <summary>
    /// BadgeBoltSize, BadgePadding and BadgeGap lay out the contents of the 18-high badge.
    /// </summary>
    public const double BadgeBoltSize = 9;
    public const double BadgePadding = 6;
    public const double BadgeGap = 3;

    /// <summary>What a pressed control's corner is rounded by, so its state reads as part of its shape.</summary>
    public const double SmallRadius = 5;

    /// <summary>In from a card's left edge to where its pills start, so they sit with the steps
    ///          rather than with the control block.</summary>
    public const double PillLead = 16;

    /// <summary>
    /// Pills are taller than the 18 badge, and PillGap separates neighbouring pills.
    /// </summary>
    public const double PillHeight = 28;
    public const double PillRadius = 7;
    public const double PillGap = 6;

    /// <summary>Horizontal padding inside an object pill, before its bolt.</summary>
    public const double PillPadding = 10;
    /// <summary>
    /// Step glyph size, its frame, and the text sizes used inside a pill.
    /// </summary>
    public const double PillStepSize = 10;
    public const double PillStepFrame = 16;
    public const double PillNameSize = 12;
    public const double PillLinkSize = 9;

    /// <summary>The spacing of the backdrop's minor rules, in scene coordinates; the diagram's
    ///          own zoom multiplies it so the rule stays graph paper at any level of detail.</summary>
    public const double GridStep = 25;

    /// <summary>The major rule's spacing expressed in minor rules; five 25px boxes a 125px tile,
    ///          which at this size reads as a measurement rather than a pattern.</summary>
    public const int GridMajorEvery = 5;

    /// <summary>The farthest in and out the diagram's own zoom goes; past these the cards stop
    ///          gaining or losing legibility and the relief they exist to give is gone.</summary>
    public const double MinimumScale = 0.5;
    /// <summary>
    /// The largest zoom matches the largest value in ScaleLevels; the smallest matches the
    /// smallest.
    /// </summary>
    public const double MaximumScale = 3.0;

    /// <summary>What the zoom control steps by, and what <c>ctrl</c>+wheel moves one notch.</summary>
    public const double ScaleStep = 0.25;

    /// <summary>Room the centred page leaves at its top for the toolbar floated over it, so a
    ///          margin fit can centre the tree in the band the toolbar is not covering rather
    ///          than in the whole page and leave that top band permanently dead.</summary>
    public const double ToolbarAllowance = 60;

    /// <summary>Room <em>Fit</em> and <em>Reset</em> leave around the tree inside the band the
    ///          toolbar allowance frees.</summary>
    public const double FitMargin = 48;

    /// <summary>The narrowest margin a <em>Fit</em> or <em>Reset</em> leaves around the tree,
    ///          whatever the zoom ends up at.</summary>
    public const double ViewMargin = 24;

    /// <summary>The zoom levels <em>Zoom in</em> and <em>Zoom out</em> step between, so
    ///          keyboard-driven steps land on round numbers.</summary>
    public static IReadOnlyList<double> ScaleLevels { get; } = [0.5, 0.75, 1.0, 1.5, 2.0];
}
