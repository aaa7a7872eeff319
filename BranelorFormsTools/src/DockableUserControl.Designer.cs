namespace Branelor.FormsTools
{
  using Syncfusion.Windows.Forms.Tools;

  partial class DockableUserControl
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// The docking manager.
    /// </summary>
    private Syncfusion.Windows.Forms.Tools.DockingManager dockingManager;

    /// <summary>
    /// Gets the dock label.
    /// </summary>
    public string DockLabel
    {
      get
      {
        return this.controlLabel;
      }
    }

    /// <summary>
    /// Gets the dock icon.
    /// </summary>
    public System.Drawing.Icon DockIcon
    {
      get
      {
        return this.controlIcon;
      }
    }

    /// <summary>
    /// Gets or sets the docking manager.
    /// </summary>
    /// <value>The docking manager.</value>
    public DockingManager DockingManager
    {
      get
      {
        return this.dockingManager;
      }

      set
      {
        this.dockingManager = value;
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // De-reference docking manager before giving back to garbage collector
        if (this.dockingManager != null)
        {
          this.dockingManager = null;
        }

        if (this.components != null)
        {
          this.components.Dispose();
        }
      }

      base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DockableUserControl));
      this.dockingManager = new Syncfusion.Windows.Forms.Tools.DockingManager(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.dockingManager)).BeginInit();
      this.SuspendLayout();
      // 
      // dockingManager
      // 
      this.dockingManager.ActiveCaptionFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
      this.dockingManager.DockLayoutStream = ((System.IO.MemoryStream)(resources.GetObject("dockingManager.DockLayoutStream")));
      this.dockingManager.DockToFill = true;
      this.dockingManager.HostControl = this;
      this.dockingManager.InActiveCaptionFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
      this.dockingManager.ReduceFlickeringInRtl = false;
      this.dockingManager.CaptionButtons.Add(new CaptionButton(CaptionButtonType.Close, "CloseButton"));
      this.dockingManager.CaptionButtons.Add(new CaptionButton(CaptionButtonType.Pin, "PinButton"));
      this.dockingManager.CaptionButtons.Add(new CaptionButton(CaptionButtonType.Menu, "MenuButton"));
      this.dockingManager.CaptionButtons.Add(new CaptionButton(CaptionButtonType.Maximize, "MaximizeButton"));
      this.dockingManager.CaptionButtons.Add(new CaptionButton(CaptionButtonType.Restore, "RestoreButton"));
      // 
      // DockableUserControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Name = "DockableUserControl";
      this.Size = new System.Drawing.Size(286, 364);
      ((System.ComponentModel.ISupportInitialize)(this.dockingManager)).EndInit();
      this.ResumeLayout(false);
    }
    #endregion
  }
}
