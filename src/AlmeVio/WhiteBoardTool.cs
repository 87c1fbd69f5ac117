/*
 * String codes for whiteboard tools "1" to "10", canvas visibility and alignment; being const
 * strings, they compare by value.
 */
using System;
using System.Windows;
using System.Drawing;

namespace AlmeVio
{
    internal static class WhiteBoardTool
    {
        public const String ArrowCursor = "1";
        public const String Pen = "2";
        public const String Eraser = "3";
        public const String ClearWB = "4";
        public const String CloseWB = "5";
        public const String CaptureWB="6";
        public const String Add_Text = "7";
        public const String Shape="8";
        public const String HighLighter="9";
        public const String EditMode="10";

        /// <summary>
        /// ShowCanvas shares "1" with ArrowCursor, so a code means nothing without knowing which
        /// field it pairs with.
        /// </summary>
        public const String ShowCanvas="1";
        public const String HideCanvas="0";

        public const String LeftAllign="0";
        public const String CenterAllign="1";
        public const String RightAllign="2";
        
    }
   
}
