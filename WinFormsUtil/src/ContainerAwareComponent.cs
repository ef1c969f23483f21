/*
 * Lets a component find the container control and form it has been placed on, both in the designer
 * and after the form has been built at run time. Assigning Site takes the designer host's root
 * component as the container control and resolves its form. EndInit runs that lookup again once
 * initialization has finished. In design mode, ParentForm can also fall back to the designer root
 * on first read. Each time a parent form is assigned, the OnParentChanged hook runs for
 * subclasses.
 */
using System.ComponentModel;
using System.Windows.Forms;

using System.ComponentModel.Design; //for form finder


namespace WinFormsUtil
{
	public class ContainerAwareComponent : System.ComponentModel.Component,ISupportInitialize
	{
    /// <summary>
    /// The designer container is disposed only on the Dispose() path, not from a finalizer.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if( disposing ) {
        if(components != null) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    public ContainerAwareComponent() : base() {
      InitializeComponent();
    }

    /// <summary>
    /// Adding itself to the container means that disposing the container also disposes this
    /// component.
    /// </summary>
    public ContainerAwareComponent(System.ComponentModel.IContainer container) : base() {
      container.Add(this);
      InitializeComponent();
    }

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      components = new System.ComponentModel.Container();
    }
    #endregion

    Form parent;
    [Browsable(false)]
    public Form ParentForm {
      // Outside design mode, or when no designer host is available, this returns only what the
      // setter stored, which may be null. Once a Form is found, it is cached and no further lookup
      // is made.
      get {
        if (parent == null) {
          if (DesignMode) {
              IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
              if(host != null) {
                parent = host.RootComponent as Form;
                if (parent!=null) OnParentChanged();
              }
          }
        }
        return parent;
      }
      set { parent = value; OnParentChanged(); }
    }
    [Browsable(true)]
    public string ParentFormName {
      get {
        // This reads the field, not ParentForm, so showing it in the property grid never starts
        // the designer lookup.
        return (parent == null)? "(None)" : parent.Name;
      }
    }


    ContainerControl containerControl;
    [Browsable(false)]
    public ContainerControl ContainerControl {
      get { return containerControl; }
      set { containerControl = value; }
    }
    [Browsable(true)]
    public string ContainerControlName {
      get {
        return (containerControl == null)? "(None)" : containerControl.Name;
      }
    }


    public override ISite Site {
      get { return base.Site; }
      // Only a ContainerControl root is used. For any other root, the existing containerControl is
      // left as it was and EndInit can retry.
      set {
        base.Site = value;
        if (value != null) {
          IDesignerHost host = value.GetService(typeof( IDesignerHost )) as IDesignerHost;
          if (host != null) {
            IComponent rootComponent = host.RootComponent;
            if (rootComponent is ContainerControl) {
              containerControl = rootComponent as ContainerControl;
              FindForm();
            }
          }
        }
      }
    }

    /// <summary>
    /// A Form root is itself the parent. Otherwise, Control.FindForm walks up the parent chain and
    /// yields null if the control is not on a form yet. Each call assigns ParentForm and so fires
    /// OnParentChanged, even when the value is unchanged.
    /// </summary>
    private void FindForm() {
      if (containerControl!=null) {
        if (containerControl is Form) ParentForm = containerControl as Form;
        else if (containerControl!=null) ParentForm = containerControl.FindForm();
      }
    }

    // If the FindForm() above failed (e.g. the component is in a DataModule),
    // then reevaluate after everything has been created
    public virtual void BeginInit() { }
    public virtual void EndInit() {
      FindForm();
    }

    /// <summary>
    /// This hook for subclasses does nothing here. It runs after ParentForm is set, including when
    /// the lazy designer lookup sets it.
    /// </summary>
    protected virtual void OnParentChanged() {
    }
  }

}
