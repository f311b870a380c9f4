/*
 * Base user control that can hide and restore a properties pane laid out as two grid columns: a
 * splitter at propColumn and the pane itself at propColumn + 1. A subclass must assign primaryGrid
 * before PropertiesVisible is set, since UpdatePropertiesVisible indexes its column definitions.
 */
#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace Zenlavik.WPF
{
    public class UserControlProperties : UserControl, IPropertiesView
    {
        #region fields

        protected GridLength lastSplitterRWidth;

        protected GridLength lastPropertiesWidth;

        protected GridLength zeroLength = new GridLength(0);

        protected int propColumn = 1;

        protected Grid primaryGrid;

        protected bool propertiesVisible = true;

        protected bool commandBrowserVisible = true;

        #endregion

        #region Properties

        public bool PropertiesVisible
        {
            get => this.propertiesVisible;

            set => this.UpdatePropertiesVisible(value);
        }

        #region Method Impl
        
        protected void UpdatePropertiesVisible(bool visible)
        {
            // Hiding saves both column widths and then sets them to zero; showing puts back the
            // last saved widths. With propColumn at 1, columns 1 and 2 are affected.
            if (visible)
            {
                this.primaryGrid.ColumnDefinitions[this.propColumn].Width = this.lastSplitterRWidth;
                this.primaryGrid.ColumnDefinitions[this.propColumn + 1].Width = this.lastPropertiesWidth;
            }
            else
            {
                this.lastSplitterRWidth = this.primaryGrid.ColumnDefinitions[this.propColumn].Width;
                this.lastPropertiesWidth = this.primaryGrid.ColumnDefinitions[this.propColumn + 1].Width;
                this.primaryGrid.ColumnDefinitions[this.propColumn].Width = this.zeroLength;
                this.primaryGrid.ColumnDefinitions[this.propColumn + 1].Width = this.zeroLength;
            }

            this.propertiesVisible = visible;
        }

        #endregion
        #endregion
    }
}
