namespace OWANotifier
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using WinFormsUtil;

    public class NewMessageForm : Form
    {
        static NewMessageForm instance = null;
        static object formLock = new object();

        int waitToRoll = 10;
        int waitToClose = 10;
        IContainer components = null;
        
        private LinkLabel lnkOpen;
        private PictureBox pic;
        private Label lblFromCaption;
        private Label lblSubject;
        private Label lblFrom;
        private Label lblCount;
        private Label lblReceived;
        public PhysicFormToaster FormToaster;
        private BindingSource bindingSource;
        private ToolStripLabel bindingNavigatorCountItem;
        private ToolStripButton bindingNavigatorMoveFirstItem;
        private ToolStripButton bindingNavigatorMovePreviousItem;
        private ToolStripSeparator bindingNavigatorSeparator;
        private ToolStripLabel bindingNavigatorPositionItem;
        private ToolStripSeparator bindingNavigatorSeparator1;
        private ToolStripButton bindingNavigatorMoveNextItem;
        private ToolStripButton bindingNavigatorMoveLastItem;
        private PictureBox picAttachment;
        private PictureBox pictureBox1;
        private LinkLabel lnkPrev;
        private LinkLabel lnkNext;
        private SimpleTimer rollTimer = new SimpleTimer();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                this.rollTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new Container();
            this.lnkOpen = new LinkLabel();
            this.pic = new PictureBox();
            this.lblFromCaption = new Label();
            this.lblSubject = new Label();
            this.lblFrom = new Label();
            this.lblCount = new Label();
            this.lblReceived = new Label();
            this.FormToaster = new PhysicFormToaster(this.components);
            this.bindingNavigatorCountItem = new ToolStripLabel();
            this.bindingNavigatorMoveFirstItem = new ToolStripButton();
            this.bindingNavigatorMoveLastItem = new ToolStripButton();
            this.bindingNavigatorMoveNextItem = new ToolStripButton();
            this.bindingNavigatorMovePreviousItem = new ToolStripButton();
            this.bindingNavigatorPositionItem = new ToolStripLabel();
            this.bindingNavigatorSeparator = new ToolStripSeparator();
            this.bindingNavigatorSeparator1 = new ToolStripSeparator();
            this.picAttachment = new PictureBox();
            this.pictureBox1 = new PictureBox();
            this.lnkPrev = new LinkLabel();
            this.lnkNext = new LinkLabel();
            this.bindingSource = new BindingSource(this.components);
            
            ((ISupportInitialize)(this.pic)).BeginInit();
            this.FormToaster.BeginInit();
            ((ISupportInitialize)(this.picAttachment)).BeginInit();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((ISupportInitialize)(this.bindingSource)).BeginInit();
            this.SuspendLayout();

            // 
            // lnkOpen
            // 
            this.lnkOpen.AutoSize = true;
            this.lnkOpen.DataBindings.Add(new Binding("Tag", this.bindingSource, "Url", true));
            this.lnkOpen.DataBindings.Add(new Binding("Enabled", this.bindingSource, "HasUrl", true));
            this.lnkOpen.Location = new Point(361, 82);
            this.lnkOpen.Name = "lnkOpen";
            this.lnkOpen.Size = new Size(31, 13);
            this.lnkOpen.TabIndex = 0;
            this.lnkOpen.TabStop = true;
            this.lnkOpen.Text = "open";
            this.lnkOpen.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkOpen_LinkClicked);
            // 
            // pic
            // 
            this.pic.Image = Properties.Resources.envelopes_nounread;
            this.pic.Location = new Point(12, 12);
            this.pic.Name = "pic";
            this.pic.Size = new Size(76, 79);
            this.pic.SizeMode = PictureBoxSizeMode.Zoom;
            this.pic.TabIndex = 2;
            this.pic.TabStop = false;
            this.pic.DoubleClick += new EventHandler(this.NewMessageForm_DoubleClick);
            this.pic.Click += new EventHandler(this.pic_Click);
            this.lblFromCaption.AutoSize = true;
            this.lblFromCaption.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblFromCaption.Location = new Point(100, 32);
            this.lblFromCaption.Name = "lblFromCaption";
            this.lblFromCaption.Size = new Size(33, 13);
            this.lblFromCaption.TabIndex = 4;
            this.lblFromCaption.Text = "From:";
            this.lblFromCaption.DoubleClick += new EventHandler(this.NewMessageForm_DoubleClick);
            // 
            // lblSubject
            // 
            this.lblSubject.DataBindings.Add(new Binding("Text", this.bindingSource, "Subject", true));
            this.lblSubject.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblSubject.Location = new Point(94, 45);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Size = new Size(284, 37);
            this.lblSubject.TabIndex = 5;
            this.lblSubject.Text = "No Subject";
            this.lblSubject.UseMnemonic = false;
            this.lblSubject.DoubleClick += new EventHandler(this.NewMessageForm_DoubleClick);
            // 
            // lblFrom
            // 
            this.lblFrom.AutoSize = true;
            this.lblFrom.DataBindings.Add(new Binding("Text", this.bindingSource, "From", true));
            this.lblFrom.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblFrom.Location = new Point(139, 32);
            this.lblFrom.Name = "lblFrom";
            this.lblFrom.Size = new Size(59, 13);
            this.lblFrom.TabIndex = 6;
            this.lblFrom.Text = "Someone";
            this.lblFrom.UseMnemonic = false;
            this.lblFrom.DoubleClick += new EventHandler(this.NewMessageForm_DoubleClick);
            // 
            // lblCount
            // 
            this.lblCount.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblCount.Location = new Point(286, 5);
            this.lblCount.Name = "lblCount";
            this.lblCount.Size = new Size(76, 16);
            this.lblCount.TabIndex = 7;
            this.lblCount.Text = "1 of 13";
            this.lblCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblCount.DoubleClick += new EventHandler(this.NewMessageForm_DoubleClick);
            // 
            // lblReceived
            // 
            this.lblReceived.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblReceived.DataBindings.Add(new Binding("Text", this.bindingSource, "Received", true, DataSourceUpdateMode.OnValidation, null, "M"));
            this.lblReceived.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblReceived.Location = new Point(307, 32);
            this.lblReceived.Name = "lblReceived";
            this.lblReceived.Size = new Size(86, 13);
            this.lblReceived.TabIndex = 8;
            this.lblReceived.Text = "2 Feb";
            this.lblReceived.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblReceived.DoubleClick += new EventHandler(this.NewMessageForm_DoubleClick);
            // 
            // FormToaster
            // 
            this.FormToaster.AutoCloseDelay = 0;
            this.FormToaster.Deccelerate = true;
            this.FormToaster.Enabled = true;
            this.FormToaster.ParentForm = this;
            this.FormToaster.Position = ToasterTray.ToastPosition.BottomRight;
            this.FormToaster.StartOpacity = 0;
            this.FormToaster.StartSpeed = 490;
            this.FormToaster.TrayOffset = 0;
            // 
            // bindingNavigatorCountItem
            // 
            this.bindingNavigatorCountItem.Name = "bindingNavigatorCountItem";
            this.bindingNavigatorCountItem.Size = new Size(36, 25);
            this.bindingNavigatorCountItem.Text = "of {0}";
            this.bindingNavigatorCountItem.ToolTipText = "Total number of items";
            // 
            // bindingNavigatorMoveFirstItem
            // 
            this.bindingNavigatorMoveFirstItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.bindingNavigatorMoveFirstItem.Name = "bindingNavigatorMoveFirstItem";
            this.bindingNavigatorMoveFirstItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorMoveFirstItem.Size = new Size(23, 25);
            this.bindingNavigatorMoveFirstItem.Text = "Move first";
            // 
            // bindingNavigatorMoveLastItem
            // 
            this.bindingNavigatorMoveLastItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.bindingNavigatorMoveLastItem.Name = "bindingNavigatorMoveLastItem";
            this.bindingNavigatorMoveLastItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorMoveLastItem.Size = new Size(23, 25);
            this.bindingNavigatorMoveLastItem.Text = "Move last";
            // 
            // bindingNavigatorMoveNextItem
            // 
            this.bindingNavigatorMoveNextItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.bindingNavigatorMoveNextItem.Name = "bindingNavigatorMoveNextItem";
            this.bindingNavigatorMoveNextItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorMoveNextItem.Size = new Size(23, 25);
            this.bindingNavigatorMoveNextItem.Text = "Move next";
            // 
            // bindingNavigatorMovePreviousItem
            // 
            this.bindingNavigatorMovePreviousItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.bindingNavigatorMovePreviousItem.Name = "bindingNavigatorMovePreviousItem";
            this.bindingNavigatorMovePreviousItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorMovePreviousItem.Size = new Size(23, 25);
            this.bindingNavigatorMovePreviousItem.Text = "Move previous";

            // 
            // bindingNavigatorPositionItem
            // 
            this.bindingNavigatorPositionItem.AccessibleName = "Position";
            this.bindingNavigatorPositionItem.AutoSize = false;
            this.bindingNavigatorPositionItem.Name = "bindingNavigatorPositionItem";
            this.bindingNavigatorPositionItem.Size = new Size(30, 25);
            this.bindingNavigatorPositionItem.Text = "0";
            this.bindingNavigatorPositionItem.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.bindingNavigatorPositionItem.ToolTipText = "Current position";
            // 
            // bindingNavigatorSeparator
            // 
            this.bindingNavigatorSeparator.Name = "bindingNavigatorSeparator";
            this.bindingNavigatorSeparator.Size = new Size(6, 28);
            // 
            // bindingNavigatorSeparator1
            // 
            this.bindingNavigatorSeparator1.Name = "bindingNavigatorSeparator1";
            this.bindingNavigatorSeparator1.Size = new Size(6, 28);

            // 
            // picAttachment
            // 
            this.picAttachment.DataBindings.Add(new Binding("Visible", this.bindingSource, "HasAttachments", true));
            this.picAttachment.Image = Properties.Resources.attachment;
            this.picAttachment.Location = new Point(384, 48);
            this.picAttachment.Name = "picAttachment";
            this.picAttachment.Size = new Size(9, 12);
            this.picAttachment.SizeMode = PictureBoxSizeMode.AutoSize;
            this.picAttachment.TabIndex = 11;
            this.picAttachment.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Properties.Resources.attachment;
            this.pictureBox1.Location = new Point(384, 48);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(9, 12);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;

            // 
            // lnkPrev
            // 
            this.lnkPrev.AutoSize = true;
            this.lnkPrev.Location = new Point(261, 5);
            this.lnkPrev.Name = "lnkPrev";
            this.lnkPrev.Size = new Size(19, 13);
            this.lnkPrev.TabIndex = 12;
            this.lnkPrev.TabStop = true;
            this.lnkPrev.Text = " < ";
            this.lnkPrev.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkPrev_LinkClicked);
            // 
            // lnkNext
            // 
            this.lnkNext.AutoSize = true;
            this.lnkNext.Location = new Point(368, 5);
            this.lnkNext.Name = "lnkNext";
            this.lnkNext.Size = new Size(19, 13);
            this.lnkNext.TabIndex = 13;
            this.lnkNext.TabStop = true;
            this.lnkNext.Text = " > ";
            this.lnkNext.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkNext_LinkClicked);
            // 
            // bindingSource
            // 
            this.bindingSource.DataSource = typeof(Message);
            this.bindingSource.PositionChanged += new EventHandler(this.bindingSource_PositionChanged);
            this.bindingSource.DataSourceChanged += new EventHandler(this.bindingSource_DataSourceChanged);

            // 
            // NewMessageForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(405, 103);
            this.Controls.Add(this.lnkNext);
            this.Controls.Add(this.lnkPrev);
            this.Controls.Add(this.picAttachment);
            this.Controls.Add(this.lblCount);
            this.Controls.Add(this.lblFrom);
            this.Controls.Add(this.lblSubject);
            this.Controls.Add(this.lblFromCaption);
            this.Controls.Add(this.pic);
            this.Controls.Add(this.lnkOpen);
            this.Controls.Add(this.lblReceived);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "NewMessageForm";
            this.Opacity = 0.8;
            this.ShowInTaskbar = false;
            this.Text = "Mail";
            this.TopMost = true;
            this.Load += new EventHandler(this.NewMessageForm_Load);
            this.DoubleClick += new EventHandler(this.NewMessageForm_DoubleClick);
            ((ISupportInitialize)(this.pic)).EndInit();
            this.FormToaster.EndInit();
            ((ISupportInitialize)(this.picAttachment)).EndInit();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            ((ISupportInitialize)(this.bindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private NewMessageForm()
        {
            InitializeComponent();
        }

        public ICollection<Message> Messages { get; set; }

        private void NewMessageForm_Load(object sender, EventArgs e)
        {
            this.bindingSource.DataSource = this.Messages;
            this.lnkNext.Enabled = this.bindingSource.Position < this.bindingSource.Count - 1;
            this.lnkPrev.Enabled = this.bindingSource.Position > 0;
            // Starting at 1 lets the popup show the first message for one more tick before it
            // begins to cycle.
            this.waitToRoll = 1;
            // The popup stays one tick per message plus two, so with a 2 second interval and 3
            // messages it closes after about 10 seconds.
            this.waitToClose = this.bindingSource.Count + 2;
            this.rollTimer.Interval = 2000;
            this.rollTimer.Tick += new EventHandler(this.rollTimer_Tick);
            this.rollTimer.Start();
        }

        /// <summary>
        /// Counts only while the toaster is fully shown, so the slide-in and slide-out time does
        /// not use up the countdown.
        /// </summary>
        private void rollTimer_Tick(object sender, EventArgs e)
        {
            // The timer ticks on its own thread; the bound controls are moved on the form's thread.
            if (this.InvokeRequired)
                this.BeginInvoke(new EventHandler(this.rollTimer_Tick), sender, e);
            else if (this.FormToaster.CompletelyShown)
            {
                // The close countdown is checked before the roll countdown, so the form closes on
                // the tick it reaches zero even if a roll is due.
                if (this.waitToClose > 0)
                    this.waitToClose--;
                // Close the forms after the roll is complete
                if (this.waitToClose == 0)
                    this.Close();
                else if (this.waitToRoll > 0)
                    this.waitToRoll--;
                else if (this.waitToRoll == 0)
                {
                    // Wraps from the last message back to the first, so the list keeps cycling
                    // until the close countdown runs out.
                    if (this.bindingSource.Position < this.bindingSource.Count - 1)
                        this.bindingSource.MoveNext();
                    else
                        this.bindingSource.MoveFirst();
                }
            }
        }

        private void lnkOpen_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.lnkOpen.Tag as string))
            {
                System.Diagnostics.Process.Start(this.lnkOpen.Tag.ToString());
            }
        }

        private void NewMessageForm_DoubleClick(object sender, EventArgs e)
        {
            this.Close();
        }

        private void lnkPrev_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if(!FormToaster.Disappearing)
            {
                // Manual navigation restarts both countdowns so the popup stays open while the
                // user browses and does not roll away from the chosen message.
                this.waitToClose = 10;
                this.waitToRoll = 10;
                this.bindingSource.MovePrevious();
            }
        }

        private void lnkNext_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (!FormToaster.Disappearing)
            {
                this.waitToClose = 10;
                this.waitToRoll = 10;
                this.bindingSource.MoveNext();
            }
        }

        /// <summary>
        /// Keeps the "n of m" text and the arrow links in step with the current message; Position
        /// is zero-based, hence the +1.
        /// </summary>
        private void bindingSource_PositionChanged(object sender, EventArgs e)
        {
            this.lblCount.Text = string.Format("{0} of {1}", this.bindingSource.Position + 1, this.bindingSource.Count);
            this.lnkNext.Enabled = this.bindingSource.Position < this.bindingSource.Count - 1;
            this.lnkPrev.Enabled = this.bindingSource.Position > 0;
        }

        private void pic_Click(object sender, EventArgs e)
        {
        }

        private void bindingSource_DataSourceChanged(object sender, EventArgs e)
        {
            // Shows the no-unread image when the list is empty or holds one read message; any
            // other list shows the unread image even if all its messages are read.
            if (this.Messages.Count == 0 || (this.Messages.Count == 1 && !this.Messages.ElementAt(0).Unread))
            {
                this.pic.Image = Properties.Resources.envelopes_nounread;
            }
            else
            {
                this.pic.Image = Properties.Resources.envelopes;
            }
        }

        public static NewMessageForm Instance 
        { 
            get
            {
                if (instance == null)
                {
                    instance = new NewMessageForm();                
                }
                return instance;
            }
        }

        /// <summary>
        /// Waits for an animating popup to finish before replacing it, pumping messages so the
        /// toaster can keep moving while this thread sleeps.
        /// </summary>
        public static NewMessageForm NewInstance
        {
            get
            {
                lock (formLock)
                {
                    if (instance != null)
                    {
                        while (instance.FormToaster.Appearing || instance.FormToaster.Disappearing)
                        {
                            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
                            Thread.Sleep(20);
                            Application.DoEvents();
                        }
                        // Only a popup that is fully shown is closed here; one that has finished
                        // disappearing is just dropped.
                        if (instance.FormToaster.CompletelyShown)
                            instance.Close();
                        Thread.CurrentThread.Priority = ThreadPriority.Normal;
                        instance = null;
                    }                    
                }
                // Creates a fresh form through Instance because the old reference was cleared
                // above.
                return Instance;
            }
        }
    }
}
