/*
 * Lets controls be moved with the mouse by hooking MouseDown, MouseMove and MouseUp on a control
 * and its descendants. A press records the cursor position within the pressed control and marks it
 * as dragging in the shared draggables map. Each move while it is marked shifts by the cursor's
 * distance from that point, and a release clears the mark. The two-argument Draggable moves the
 * pressed control itself. The three-argument form moves a given parent instead, which it records
 * in the parents map.
 */
namespace Upgrader
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    public static class DraggableControls
    {
        /// <summary>
        /// A key's presence means its handlers are attached. The value is true between that
        /// control's MouseDown and MouseUp.
        /// </summary>
        private static Dictionary<Control, bool> draggables = new Dictionary<Control, bool>();
        private static Dictionary<Control, Control> parents = new Dictionary<Control, Control>();
        /// <summary>
        /// The cursor position within the pressed control at MouseDown. One value is shared by
        /// every registered control.
        /// </summary>
        private static Size mouseOffset;

        public static void Draggable(Control control, bool Enable)
        {
            if (Enable)
            {
                if (!draggables.ContainsKey(control))
                {
                    AddMouseEventRecursively(control);
                }
            }
            else if (draggables.ContainsKey(control))
            {
                // Unhooking walks the children itself, because the two-argument registration
                // hooked every descendant.
                control.MouseDown -= new MouseEventHandler(DraggableControls.control_MouseDown);
                control.MouseUp -= new MouseEventHandler(DraggableControls.control_MouseUp);
                control.MouseMove -= new MouseEventHandler(DraggableControls.control_MouseMove);
                draggables.Remove(control);
                foreach (Control child in control.Controls) Draggable(child, false);
            }
        }

        public static void Draggable(Control control, Control parent, bool Enable)
        {
            if (Enable)
            {
                if (!draggables.ContainsKey(control))
                {
                    AddMouseEventRecursively(control, parent);
                }
            }
            else if (draggables.ContainsKey(control))
            {
                control.MouseDown -= new MouseEventHandler(DraggableControls.control_MouseDown);
                control.MouseUp -= new MouseEventHandler(DraggableControls.control_MouseUp);
                // This removes parent_MouseMove, the move handler that the parent overload
                // attaches. Children skipped at registration are not keys, so the recursive call
                // does nothing for them.
                control.MouseMove -= new MouseEventHandler(DraggableControls.parent_MouseMove);
                draggables.Remove(control);
                parents.Remove(control);
                foreach (Control child in control.Controls) Draggable(child, parent, false);
            }
        }

        private static void AddMouseEventRecursively(Control control, Control parent)
        {
            // Add throws if a descendant is already registered by a call of its own, while Draggable
            // checks only the top control.
            draggables.Add(control, false);
            parents.Add(control, parent);
            control.MouseDown += new MouseEventHandler(DraggableControls.control_MouseDown);
            control.MouseUp += new MouseEventHandler(DraggableControls.control_MouseUp);
            control.MouseMove += new MouseEventHandler(DraggableControls.parent_MouseMove);
            if (control.Controls.Count >= 1)
            {
                foreach (Control child in control.Controls)
                {
                    // Text boxes, combo boxes, buttons and children with a non-empty Tag are
                    // skipped, along with their descendants. They keep their own mouse handling
                    // and do not drag the parent.
                    if (!(child is TextBox) && !(child is ComboBox) && !(child is Button) && (child.Tag == null || string.IsNullOrEmpty(child.Tag.ToString())))
                    {
                        AddMouseEventRecursively(child, parent);
                    }
                }
            }
        }

        private static void AddMouseEventRecursively(Control control)
        {
            draggables.Add(control, false);
            control.MouseDown += new MouseEventHandler(DraggableControls.control_MouseDown);
            control.MouseUp += new MouseEventHandler(DraggableControls.control_MouseUp);
            control.MouseMove += new MouseEventHandler(DraggableControls.control_MouseMove);
            if (control.Controls.Count >= 1)
            {
                foreach (Control child in control.Controls)
                {
                    AddMouseEventRecursively(child);
                }
            }
        }

        private static void control_MouseDown(object sender, MouseEventArgs e)
        {
            // e.Location is relative to the sender, so the offset is the grab point inside that
            // control.
            mouseOffset = new Size(e.Location);
            draggables[(Control) sender] = true;
        }

        private static void control_MouseMove(object sender, MouseEventArgs e)
        {
            if (draggables[(Control) sender])
            {
                // Since the control follows the cursor, the grab point is restored. Pressed at
                // (10,10) with the cursor now at (15,12), the control shifts by (5,2), which puts
                // the cursor back at (10,10) within it.
                Point point = e.Location - mouseOffset;
                ((Control) sender).Left += point.X;
                ((Control) sender).Top += point.Y;
            }
        }

        private static void control_MouseUp(object sender, MouseEventArgs e)
        {
            // Any button release ends the drag for this control only.
            draggables[(Control) sender] = false;
        }

        private static void parent_MouseMove(object sender, MouseEventArgs e)
        {
            if (draggables[(Control) sender])
            {
                Point point = e.Location - mouseOffset;
                // The sender moves with the parent, so shifting the parent by this delta brings
                // the cursor back to the grab point inside the sender.
                parents[(Control) sender].Left += point.X;
                parents[(Control) sender].Top += point.Y;
            }
        }
    }
}
