using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace WinFormsUtil
{
  /// <summary>
  /// Makes a DataGridView able to display an expander cell for each row in the specified column to display
  /// a child control in a region of the row bounds.
  /// </summary>
  public class ExpanderDataGridViewColumn : DataGridViewImageColumn
  {
    /// <summary>
    /// Raised before a child control is built for a row; a handler may set ChildControl on the
    /// args, otherwise an "(Empty)" label is used.
    /// </summary>
    public event EventHandler<ChildControlEventArgs> ChildControl_Create;
    public event EventHandler<ChildControlEventArgs> ChildControl_Expanded;
    public event EventHandler<ChildControlEventArgs> ChildControl_Collapsed;

    /// <summary>
    /// The grid the handlers are attached to, and the child panels made for its rows, so that
    /// those of removed rows can be destroyed.
    /// </summary>
    DataGridView grid;
    List<Panel> childPanels;

    /// <summary>
    /// Handlers are added each time the column joins a grid and removed from the grid it leaves.
    /// </summary>
    protected override void OnDataGridViewChanged()
    {
      base.OnDataGridViewChanged();

      if (grid != null)
      {
        grid.Paint -= new PaintEventHandler(DataGridView_Paint);
        grid.CellClick -= new DataGridViewCellEventHandler(DataGridView_CellClick);
        grid.RowsAdded -= new DataGridViewRowsAddedEventHandler(DataGridView_RowsAdded);
        grid.RowsRemoved -= new DataGridViewRowsRemovedEventHandler(DataGridView_RowsRemoved);
      }
      grid = this.DataGridView;
      childPanels = new List<Panel>();

      if (this.DataGridView != null)
      {
        DataGridView.Paint += new PaintEventHandler(DataGridView_Paint);
        DataGridView.CellClick += new DataGridViewCellEventHandler(DataGridView_CellClick);
        DataGridView.RowsAdded += new DataGridViewRowsAddedEventHandler(DataGridView_RowsAdded);
        DataGridView.RowsRemoved += new DataGridViewRowsRemovedEventHandler(DataGridView_RowsRemoved);
      }
    }

    /// <summary>
    /// Ensure all the new rows have the correct tag for storing expand state.
    /// </summary>
    void DataGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
    {
      try
      {
        if (this.DataGridView != null)
        {
          // Create the tag for the expand state of this cell
          for (int i=e.RowIndex; i<e.RowIndex+e.RowCount; i++)
          {
            // Runs once per added row; MinimumHeight is taken here as the collapsed height that
            // expanding adds to and collapsing returns to.
            var row = this.DataGridView.Rows[i];

            // Create a tag for the image cell so that we can track data
            row.Cells[this.Index].Tag = new ExpanderDataGridViewCellTag();

            // Store the minimum height of the row before expanding so we don't reduce the row size
            // to something smaller than the default
            row.MinimumHeight = row.Height;

            // The icon shows the collapsed state because every new tag starts with Expanded false.
            row.Cells[this.Index].Value = Resources.collapsed;
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.ToString());
      }
    }

    /// <summary>
    /// Draw the child control where needed.
    /// The minimum height of each row can be adjusted in here, but must take into account
    /// that this event will be called often.
    /// </summary>
    void DataGridView_Paint(object sender, PaintEventArgs e)
    {
      try
      {
        // Firstly we need to find the right-most position of our cell area to determine
        // the bounds of our child control (so we don't overflow the grid).
        if (this.DataGridView != null)
        {
          // Child bounds come from the summed widths of all columns, not only the displayed ones;
          // the offset is the summed width of the columns before this one.
          int totalColumnWidth = 0;
          int rowHeaderWidthForChildControlXOffset = 0;
          int colXForChildControlXOffset = 0;

          // Calculate the area of available width for our child control
          foreach (DataGridViewColumn col in this.DataGridView.Columns)
          {
            if (col == this) colXForChildControlXOffset = totalColumnWidth;
            totalColumnWidth += col.Width;
          }

          if (this.DataGridView.RowHeadersVisible) rowHeaderWidthForChildControlXOffset = this.DataGridView.RowHeadersWidth;

          // Now iterate the visible rows in the grid and for those expended, draw their child panel.
          foreach (DataGridViewRow row in this.DataGridView.Rows)
          {
            ExpanderDataGridViewCellTag tag = row.Cells[this.Index].Tag as ExpanderDataGridViewCellTag;
            if (tag != null)
            {
              // With cutOverflow true, a row outside the view yields an empty rectangle, which the
              // visibility test below treats as hidden.
              Rectangle rowRect = this.DataGridView.GetRowDisplayRectangle(row.Index, true);

              // Translate the row display rectangle to become the child control cell rectangle by
              // covering from this cell to the end of the total column width.
              rowRect.X += (rowHeaderWidthForChildControlXOffset) + colXForChildControlXOffset;
              rowRect.Width -= rowHeaderWidthForChildControlXOffset + colXForChildControlXOffset;
              rowRect.Width = Math.Min(rowRect.Width, totalColumnWidth - colXForChildControlXOffset);

              // Row is visible and expanded
              if ((rowRect.Top > 0 || rowRect.Height > 0) && tag.Expanded)
              {
                bool invalidate = false;

                // Create the control the first time we need if
                if (tag.ChildControl == null)
                {
                  tag.ChildControl = createChildPanel(row.Index);
                }

                // The child panel lives in the grid's parent, so grid coordinates are moved into
                // the parent's coordinates.
                rowRect.Offset(DataGridView.Location);

                // The panel sits below the original row strip. For example, a row 20 high expanded
                // to 120 gives a panel 99 high starting 20 down, with the last pixel left for the
                // row divider.
                rowRect.Height -= row.MinimumHeight; // push remaining available space down by original height
                rowRect.Y += row.MinimumHeight;
                // This is compared before the one-pixel trim, so the trimmed bounds always differ
                // from it and an expanded row is invalidated on every paint.
                if (tag.ChildControl.Bounds != rowRect) invalidate = true; // changed so invalidate
                rowRect.Height -= 1;
                tag.ChildControl.Bounds = rowRect;


                if (tag.ChildControl is Panel)
                {
                  Panel panel = (Panel)tag.ChildControl;
                  // The panel's Tag holds the real child; it is sized to the full column width and
                  // moved left by the scroll offset so it scrolls along with the grid.
                  Control childControl = (Control)panel.Tag;
                  childControl.Anchor = AnchorStyles.None;
                  childControl.Dock = DockStyle.None;
                  childControl.Size = new System.Drawing.Size(totalColumnWidth, panel.Height);
                  childControl.Location = new System.Drawing.Point(-this.DataGridView.HorizontalScrollingOffset, 0);
                }

                if (invalidate) tag.ChildControl.Invalidate(true);

                // Make it visible
                tag.ChildControl.Visible = true;
              }
              else
              {
                if (tag.ChildControl != null)
                  tag.ChildControl.Visible = false;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.ToString());
      }
    }

    /// <summary>
    /// First creates a Panel which is the parent of the child. Then calls CreateChildControl.
    /// If null is returned, a small "Empty" Label will be displayed.
    /// </summary>
    Control createChildPanel(int row)
    {
      // The panel starts hidden and is only shown by the paint handler once its bounds are set;
      // BringToFront keeps it over the grid.
      Panel parent = new Panel();
      parent.Visible = false;
      this.DataGridView.Parent.Controls.Add(parent);
      parent.BringToFront();

      Control child = CreateChildControl(row, parent);

      parent.Tag = child;
      childPanels.Add(parent);

      return parent;
    }

    /// <summary>
    /// Destroys the child panels that no row holds any more, once rows are removed or cleared.
    /// </summary>
    void DataGridView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
    {
      var kept = this.DataGridView.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[this.Index].Tag as ExpanderDataGridViewCellTag).Where(t => t != null).Select(t => t.ChildControl);
      foreach (Panel panel in childPanels.Except(kept).ToList())
      {
        destroyChildPanel(e.RowIndex, panel);
        panel.Dispose();
        childPanels.Remove(panel);
      }
    }

    /// <summary>
    /// Override to build the child yourself; the returned control is added to the parent, and the
    /// parent takes its size and minimum size, which sets how tall the expanded row becomes.
    /// </summary>
    protected virtual Control CreateChildControl(int row, Panel parent)
    {
      Control ctl = null;

      // Create an event to see if anyone wants to drive the creation of this control
      if (ChildControl_Create != null)
      {
        ChildControlEventArgs e = new ChildControlEventArgs(row, parent);
        ChildControl_Create(this, e);
        if (e.ChildControl != null) ctl = e.ChildControl;
      }

      // If we still have no control, we shall create one
      if (ctl == null)
      {
        // Invent a nice placeholder to let the user know we're about to do something
        Label label = new Label();
        label.Text = "(Empty)";
        label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        label.Dock = DockStyle.None;
        label.AutoSize = false;
        // The label is added before it is sized so its layout is accurate; adding it again below
        // does not duplicate it.
        parent.Controls.Add(label); // Add this to give accurate layout
        label.Size = new System.Drawing.Size(100, 32);
        ctl = label;
      }

      parent.Controls.Add(ctl);
      ctl.Location = new System.Drawing.Point(0, 0);
      parent.Size = ctl.Size;
      parent.MinimumSize = ctl.MinimumSize;

      return ctl;
    }

    /// <summary>
    /// Destroys the panel and child controls
    /// </summary>
    void destroyChildPanel(int row, Panel panel)
    {
      // Takes the child out of the panel first, then takes the panel out of the grid's parent;
      // neither control is disposed here.
      DestroyChildControl(row, panel.Tag as Control, panel);
      this.DataGridView.Parent.Controls.Remove(panel);
    }

    /// <summary>
    /// Allows customized destruction of the child control (i.e. ask if need to save)
    /// </summary>
    protected virtual void DestroyChildControl(int row, Control childControl, Panel parent)
    {
      parent.Controls.Remove(childControl);
    }

    void DataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
    {
      if (e.ColumnIndex == this.Index && e.RowIndex >= 0)
      {
        DataGridViewImageCell cell = this.DataGridView[e.ColumnIndex, e.RowIndex] as DataGridViewImageCell;
        if (cell != null)
        {
          // Toggle the expanded state
          ExpanderDataGridViewCellTag tag = cell.Tag as ExpanderDataGridViewCellTag;
          // A cell in this column without an ExpanderDataGridViewCellTag is ignored.
          if (tag != null && tag.ExpandEnabled)
            ExpandRow(cell.RowIndex, !tag.Expanded);
        }
      }
    }

    /// <summary>
    /// Expanding makes the row its collapsed height plus the child panel height; collapsing goes
    /// back to MinimumHeight. Rows without a tag are ignored.
    /// </summary>
    public void ExpandRow(int rowIndex, bool expand)
    {
      try
      {
        if (rowIndex >= 0)
        {
          DataGridViewImageCell cell = this.DataGridView[this.Index, rowIndex] as DataGridViewImageCell;
          if (cell != null)
          {
            ExpanderDataGridViewCellTag tag = cell.Tag as ExpanderDataGridViewCellTag;
            if (tag != null)
            {
              // Toggle the expanded state
              if (expand)
              {
                tag.Expanded = true;

                // Create the control right now to force re-layout
                if (tag.ChildControl == null)
                {
                  // Created here, not just at paint time, so its height is known before the row is
                  // resized.
                  tag.ChildControl = createChildPanel(cell.RowIndex);
                  tag.ChildControl.Visible = false;
                }

                cell.OwningRow.Height = cell.OwningRow.MinimumHeight + tag.ChildControl.Height;

                // change icon
                cell.Value = Resources.expanded;

                if (ChildControl_Expanded != null) ChildControl_Expanded(this, new ChildControlEventArgs(rowIndex, tag.ChildControl as Panel, tag.ChildControl.Tag as Control));
              }
              else
              {
                tag.Expanded = false;
                // A row that has never been expanded has no ChildControl yet.
                if (tag.ChildControl != null)
                  tag.ChildControl.Visible = false;
                cell.OwningRow.Height = cell.OwningRow.MinimumHeight;

                // change icon
                cell.Value = Resources.collapsed;

                if (ChildControl_Collapsed != null) ChildControl_Collapsed(this, new ChildControlEventArgs(rowIndex, tag.ChildControl as Panel, tag.ChildControl == null ? null : tag.ChildControl.Tag as Control));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.ToString());
      }
    }

    public static Control GetChildControl(DataGridViewRow dr)
    {
      ExpanderDataGridViewCellTag tag = dr.Cells.Cast<DataGridViewCell>().Select(c => c.Tag).OfType<ExpanderDataGridViewCellTag>().FirstOrDefault();
      if (tag != null && tag.ChildControl != null)
      {
        if (tag.ChildControl is Panel)
          return ((Panel)tag.ChildControl).Tag as Control;
        else
          return tag.ChildControl;
      }
      return null;
    }

    public static void CloneDataGridView(DataGridView original, DataGridView copy)
    {
      CloneDataGridView(original, copy, false);
    }

    /// <summary>
    /// Copies columns, rows not counting the new-row placeholder if asked, and then every public
    /// read/write DataGridView property that is browsable and in the Appearance, Behavior or Layout
    /// category.
    /// </summary>
    public static void CloneDataGridView(DataGridView original, DataGridView copy, bool copyRows)
    {
      // Copy columns
      copy.Columns.Clear();
      foreach (DataGridViewColumn col in original.Columns)
        copy.Columns.Add((DataGridViewColumn)col.Clone());

      // Also copy rows if possible
      if (copyRows)
      {
        copy.Rows.Clear();
        foreach (DataGridViewRow row in original.Rows)
          if (!row.IsNewRow)
            copy.Rows.Add((DataGridViewRow)row.Clone());
      }

      PropertyInfo[] properties = typeof(DataGridView).GetProperties();
      foreach (PropertyInfo prop in properties)
      {
        if (prop.CanWrite && prop.CanRead)
        {
          string category = null;
          bool browsable = true;
          bool copyable = false;

          foreach (object o in prop.GetCustomAttributes(true))
          {
            if (o is System.ComponentModel.CategoryAttribute)
              category = ((System.ComponentModel.CategoryAttribute)o).Category;
            else if (o is System.ComponentModel.BrowsableAttribute)
              browsable = ((System.ComponentModel.BrowsableAttribute)o).Browsable;
          }

          if (browsable)
          {
            if (category == "Appearance" || category == "Behavior" || category == "Layout")
              copyable = true;
          }

          if (copyable)
          {
            prop.SetValue(copy, prop.GetValue(original, null), null);
          }
        }
      }
    }

    /// <summary>
    /// Parent is the hosting panel, ChildControl the control inside it; for the create event a
    /// handler sets ChildControl.
    /// </summary>
    public class ChildControlEventArgs : EventArgs
    {
      public int RowIndex;
      public Panel Parent = null;
      public Control ChildControl = null;
      public ChildControlEventArgs(int rowIndex, Panel parent)
      {
        RowIndex = rowIndex;
        Parent = parent;
      }
      public ChildControlEventArgs(int rowIndex, Panel parent, Control childControl)
      {
        RowIndex = rowIndex;
        Parent = parent;
        ChildControl = childControl;
      }
    }

    public class ExpanderDataGridViewCellTag
    {
      public ExpanderDataGridViewCellTag()
        : this(true)
      { }

      public bool Expanded = false;
      /// <summary>
      /// When false, clicking the cell does not toggle, but ExpandRow can still expand the row.
      /// </summary>
      public bool ExpandEnabled = true;
      public Control ChildControl = null;

      public ExpanderDataGridViewCellTag(bool expandEnabled)
      {
        ExpandEnabled = expandEnabled;
      }
    }
  }
}
