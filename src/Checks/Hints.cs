/*
 * Holds the fix text that each check passes as the last Issue argument. Each check picks the
 * constant that matches the problem it found, and the text is shown to the user as written.
 */
namespace PrePlotCheck.Checks
{
    /// <summary>
    /// One plain-text fix line per issue kind.
    /// </summary>
    internal static class Hints
    {
        public const string XrefMissing = "Open the Xref palette (command XREF), select this xref and set the correct path, then reload it.";
        public const string XrefUnloaded = "In the Xref palette (command XREF) right-click this xref and choose Reload, or detach it if it is no longer needed.";
        public const string XrefAbsolutePath = "In the Xref palette (command XREF) right-click this xref and change its path type to Relative, so it keeps working when the drawing is moved.";
        /// <summary>
        /// Shared by missing raster images, missing PDF underlays and unreadable PDF definitions.
        /// </summary>
        public const string ImageMissing = "Open the Xref palette (command XREF), find this file in the list and set the correct path, or detach it if it is no longer needed.";
        /// <summary>
        /// FontCheck uses this for styles it treats as TrueType, meaning a typeface is set or the
        /// file is .ttf, .ttc or .otf.
        /// </summary>
        public const string FontTrueType = "Install the font in Windows, or choose another font for this text style with the STYLE command.";
        public const string FontShx = "Copy the .shx file into a folder on AutoCAD's support file search path (command OPTIONS, Files tab), or choose another font for this text style with the STYLE command.";
        public const string LayoutNoViewport = "Open this layout and create a viewport (command MVIEW) if the drawing should appear on the sheet, or delete the layout if it is not needed.";
        public const string TitleBlockFill = "Double-click the title block on this layout (or use command EATTEDIT) and fill in or correct the attribute.";
        public const string SheetNumberDuplicate = "Give each sheet its own number: edit the title block attribute on every layout listed in the message.";
        /// <summary>
        /// Used per layout when some other layout does have a recognised sheet number attribute.
        /// </summary>
        public const string SheetNumberAttributeMissing = "The title block on this layout has no attribute with a recognised sheet number tag (such as SHEET_NUMBER, SHEETNO or DWG_NO).";
        /// <summary>
        /// Used once, with Info severity, when no layout at all has a recognised sheet number
        /// attribute.
        /// </summary>
        public const string SheetNumberNotRecognised = "If your sheet numbers are plain text instead of block attributes, this check cannot see them. The other checks are not affected.";
        /// <summary>
        /// Paired with the Warning-level Defpoints issues, while NonPlotLayer goes with the
        /// Info-level ones.
        /// </summary>
        public const string DefpointsLayer = "Defpoints never prints. Move text and geometry that should appear in the PDF to a normal layer (select the objects and change their layer in the Properties palette).";
        public const string NonPlotLayer = "This layer is set not to plot (the Plot column in the Layer Properties Manager, command LAYER). If these objects should be printed, move them to a plotting layer or turn plotting on for the layer.";
        /// <summary>
        /// Attached to the single warning per space that groups all of that space's hand-typed
        /// dimensions.
        /// </summary>
        public const string DimensionTextOverride = "Select the dimension, open the Properties palette and clear the Text override field so the measured value shows again. Keep it only if the typed text is intended.";
    }
}
