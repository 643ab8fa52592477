using System.Web;
using Rallatro.Core;
using System.Drawing;

namespace Rallatro.Web
{
  /// <summary>
  /// Методы, реализующие цветовую палитру клиентской части RALLATRO WEB.
  /// </summary>
  class ColorPallete
  {
    /// <summary>
    /// Возвращает цвет состояния для точки учета.
    /// </summary>
    internal static Color GetColorForMeasurePointState(MeasurePointState state)
    {
      // Only Error, Warning and None have a colour; any other state, including values outside the
      // enum, yields Color.Empty.
      switch (state)
      {
        case MeasurePointState.Error:
          return Color.FromArgb(255, 155, 155);
        case MeasurePointState.Warning:
          return Color.FromArgb(255, 245, 125);
        case MeasurePointState.None:
          return Color.FromArgb(230, 230, 230);
        default:
          return Color.Empty;
      }
    }
  }
}
