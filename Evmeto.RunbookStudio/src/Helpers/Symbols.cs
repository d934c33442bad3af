namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// HTML-style character references for glyphs shown in the UI, decoded where they are used in
    /// markup.
    /// </summary>
    public static class Symbols
    {
        public const string Junction = "&#x1F4A2;"; // U+1F4A2
        public const string AddSymbol = "&#xE109;"; // Plus sign 
        public const string AsteriskSymbol = "&#x2731;";
        public const string BellSymbol = "&#x1F514;"; // U+1F514
        public const string Bullet = "&#2024;";
        public const string CancelSymbol = "&#xE10A;";  // Back sign
        public const string CheckMarkSymbol = "&#xE10B;"; // Round black tick
        public const string CloudSymbol = "&#x2601;"; // U+2601 
        public const string CopySymbol = "&#xE16F;"; // Copy (two pages)
        public const string CompletedSymbol = "&#xE930;"; // Task
        public const string DeleteSymbol = "&#x274C;"; // Red cross
        public const string DeltaSymbol = "&#x394;"; // Capital delta/triangle symbol
        public const string DisabledSymbol = "&#x26D4;"; // No Entry symbol
        public const string DiscardSymbol = "&#xE107;"; 
        public const string DownloadSymbol = "&#xE118;";
        public const string EditSymbol = "&#xE104;"; // Edit symbol - pencil
        public const string ExclamationSymbol = "&#xE171"; // Exclamation Mark
        public const string ImportantSymbol = "&#xE171;";
        public const string FindSymbol = "&#xE11A;";
        public const string FlagSymbol = "&#xE129;";
        public const string FolderSymbol = "&#xE188;";
        public const string FullScreenSymbol = "&#xE1D9;";
        public const string HideSymbol = "&#xE16A;"; // Square with arrow pointing downwards
        public const string ImportSymbol = "&#xE150;"; // Down arrow
        public const string ImportAllSymbold = "&#xE151;"; // Down arrow over bar

        public const string InfoSymbol = "&#x24D8;"; // U+24D8

        public const string LinkSymbol = "&#xE167;"; // Wire link

        public const string MoreSymbol = "&#xE10C;"; // Horizontal 3 dots
        public const string NextSymbol = "&#xE111;";
        /// <summary>
        /// Sharing a code with CancelSymbol keeps cancel and "no" buttons looking the same.
        /// </summary>
        public const string NoSymbol = "&#xE10A;"; // Back sign - same code as Cancel
        
        public const string OutSymbol = "&#xE110;"; // Left Arrow

        public const string PinSymbol = "&#xE141;";
        public const string PlaySymbol = "&#xE102;"; // Play
        public const string PublishSymbol = "&#xE12B;"; // Cloud Place
        public const string RefreshSymbol = "&#xE117;";
        public const string RepairSymbol = "&#xE15E;"; // Wrench
        public const string ResumeSymbol = "&#xE10D;"; 
        public const string RemoveSymbol = "&#xE108;"; // Minus sign
        public const string RepeatSymbol = "&#xE1CD;";
        public const string RotateSymbol = "&#xE14A;";
        
        public const string SuspendSymbol = "&#xE103;"; // Pause
        /// <summary>
        /// Same code as OutSymbol, so upload and out actions share a glyph.
        /// </summary>
        public const string UploadSymbol = "&#xE110;";
        public const string SaveSymbol = "&#xE105;"; // Save (Floppy) 
        public const string ShowSymbol = "&#xE169;"; // Square with arrow pointing upwards
        public const string StopSymbol = "&#xE15B;";
        public const string SwitchSymbol = "&#xE13C;"; // Horizontal double arrow
        public const string SyncSymbol = "&#xE149;"; // Vertical double arrow

        public const string WarningSymbol = "&#x26A0;"; // Warning symbol

        /// <summary>
        /// Same code as CheckMarkSymbol, so confirm and "yes" buttons look the same.
        /// </summary>
        public const string YesSymbol = "&#xE10B;"; // Round black tick - same as check mark
    }
}
