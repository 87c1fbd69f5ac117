/*
 * Integer codes for whiteboard shapes, numbered 0 to 11 without gaps, so any value outside that
 * range names no shape.
 */
namespace AlmeVio
{
   internal static class ShapeType
    {
       public const int Ellipse = 0;
       public const int Rectangle = 1;
       public const int Triangle = 2;
       public const int Arrow = 3;
       public const int SolidArrow = 4;
       public const int Line = 5;
       public const int ArrowHead = 6;
       public const int Pentagon = 7;
       public const int Hexagon = 8;
       public const int Star = 9;
       public const int Rhombus = 10;
       public const int BigO = 11;
    }
}
