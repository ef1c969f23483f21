using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace WinFormsUtil
{
    /// <summary>
    /// Defines the position and behaviour of a collection of FormToaster objects.
    /// </summary>
    public class ToasterTray
    {
        /// <summary>
        /// Defines the position of a ToasterTray.
        /// </summary>
        public enum ToastPosition : byte {
            /// <summary>
            /// A position that indicates to use whatever position is currently appropriate.
            /// </summary>
            Default = 0,
            /// <summary>
            /// A position to the center of the screen.
            /// </summary>
            Center = 1, 
            /// <summary>
            /// A position to the top-left of the screen.
            /// </summary>
            TopLeft = 2, 
            /// <summary>
            /// A position to the top-right of the screen.
            /// </summary>
            TopRight = 3,
            /// <summary>
            /// A position to the bottom-left of the screen.
            /// </summary>
            BottomLeft = 4, 
            /// <summary>
            /// A position to the bottom-right of the screen.
            /// </summary>
            BottomRight = 5}

        private object toasterTrayLock = new object();

        private ToasterTray.ToastPosition position;
        
        /// <summary>
        /// One shared tray per position, created on first request by Get.
        /// </summary>
        private static List<ToasterTray> trays;

        /// <summary>
        /// For corner trays the order follows TrayOffset, because NewToaster inserts each toaster
        /// before the first visible one above its gap.
        /// </summary>
        public List<FormToaster> ActiveToasters;

        /// <summary>
        /// Gets the position where this object is positioning its toaster objects.
        /// </summary>
        public ToasterTray.ToastPosition Position
        {
            get { return position; }
        }

        /// <summary>
        /// Gets a toaster tray which can be used to display FormToaster windows.
        /// </summary>
        /// <param name="position">The position where the toaster should be displayed.</param>
        /// <returns>A ToasterTray instance that can be used to position toaster windows.</returns>
        public static ToasterTray Get(ToastPosition position)
        {
            // Returns the existing tray for this position, or creates and registers a new one.
            // Repeated calls with one position share a tray.
            if (trays == null) trays = new List<ToasterTray>();
            foreach (ToasterTray tray in trays)
            {
                if (tray.Position == position) return tray;
            }
            
            ToasterTray newTray = new ToasterTray(position);

            trays.Add(newTray);

            return newTray;
        }

        public int bottomLeftOffset = 0;
        public int bottomRightOffset = 0;
        public int topLeftOffset = 0;
        public int topRightOffset = 0;

        private ToasterTray(ToastPosition position)
        {
            this.position = position;
            this.ActiveToasters = new List<FormToaster>();
        }

        public int ToastersAppearing
        {
            get
            {
                int count = 0;

                foreach (FormToaster toaster in ActiveToasters)
                {
                    if (toaster.Appearing) count++;
                }

                return count;
            }
        }

        public int ToastersDisappearing
        {
            get
            {
                int count = 0;

                foreach (FormToaster toaster in ActiveToasters)
                {
                    if (toaster.Disappearing) count++;
                }

                return count;
            }
        }

        public int ToastersCompletelyShown
        {
            get
            {
                int count = 0;

                foreach (FormToaster toaster in ActiveToasters)
                {
                    if (toaster.CompletelyShown) count++;
                }

                return count;
            }
        }

        /// <summary>
        /// For corner trays, finds the first gap between appearing or fully shown toasters that
        /// fits the new height, and sets TrayOffset to the start of that gap. Disappearing toasters
        /// are skipped, so their space counts as free. Example: visible toasters at offsets 0
        /// (height 100) and 250 (height 80). A new toaster 120 high goes between them at offset
        /// 100. A toaster 200 high goes after them at offset 330.
        /// </summary>
        internal void NewToaster(FormToaster toaster)
        {
            lock (toasterTrayLock)
            {
                toaster.ParentFormShowing += new EventHandler(toaster_ParentFormShowing);
                toaster.ParentFormClosed += new EventHandler(toaster_ParentFormClosed);

                switch (position)
                {
                    case ToastPosition.TopLeft:
                    case ToastPosition.TopRight:
                    case ToastPosition.BottomLeft:
                    case ToastPosition.BottomRight:
                        int insertIndex = -1;
                        int height = 0;

                        for (int i = 0; i < ActiveToasters.Count; i++)
                        {
                            FormToaster otherToaster = ActiveToasters[i];
                            if (otherToaster.Appearing || otherToaster.CompletelyShown)
                            {
                                if (toaster.CompletelyShownRectangle.Height + height <= otherToaster.TrayOffset)
                                {
                                    insertIndex = i;
                                    toaster.TrayOffset = height;
                                    break;
                                }
                                else
                                {
                                    height = otherToaster.TrayOffset + otherToaster.CompletelyShownRectangle.Height;
                                }
                            }
                        }

                        if (insertIndex >= 0)
                            ActiveToasters.Insert(insertIndex, toaster);
                        else
                        {
                            toaster.TrayOffset = height;
                            ActiveToasters.Add(toaster);
                        }
                        break;
                    // Default and Center toasters are appended without a TrayOffset being
                    // assigned.
                    default:
                        ActiveToasters.Add(toaster);
                        break;
                }
            }
        }

        void toaster_ParentFormShowing(object sender, EventArgs e)
        {
            lock (toasterTrayLock)
            {
                FormToaster shownToaster = sender as FormToaster;
                if (shownToaster != null)
                {
                }
            }
        }

        void toaster_ParentFormClosed(object sender, EventArgs e)
        {
            lock (toasterTrayLock)
            {
                FormToaster closedToaster = sender as FormToaster;
                if (closedToaster != null)
                {
                    // Removal frees this toaster's offset range for later NewToaster calls.
                    ActiveToasters.Remove(closedToaster);
                }
            }
        }
    }
}
