/*
 * A TextBlock for tool tips that wraps its text and is capped at 500 by 400 units.
 */
using System.Windows.Controls;

namespace BriraTor.ReportGui.GuiControls
{
    public class ToolTipTextBlock : TextBlock
    {
        public ToolTipTextBlock()
        {
            this.MaxWidth = 500;
            this.MaxHeight = 400;

            this.TextWrapping = System.Windows.TextWrapping.Wrap;
        }

    }
}
