/*
 * Lets several logical forms share one host Form by moving their controls into and out of the
 * host's Controls collection. VirtualFormManager keeps the list of forms: building a VirtualForm
 * registers it with a manager, which hides it and listens for its menu changes. ShowForm hides
 * every other form, copies the caption to the host and shows the chosen one; closing a form that
 * has a Parent shows the parent instead. When the visible form's menu changes, the manager raises
 * ProvideCustomMenu with that form's items, and a LocaleManager's LanguageChanged is passed on to
 * every form.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Rendario.Utility
{
  public delegate void ProvideCustomMenuEventHandler(object sender, ProvideCustomMenuEventArgs args);
  /// <summary>
  /// Items starts as null, and the manager fills it from the active form's MenuItems before raising
  /// ProvideCustomMenu.
  /// </summary>
  public class ProvideCustomMenuEventArgs: EventArgs
  {
    private MenuItem[] items;
    public MenuItem[] Items
    {
      get { return items; }
      set { items = value; }
    }
    
    public ProvideCustomMenuEventArgs()
    {
      items = null;
    }
  }
  
  public class VirtualForm
  {
    private ArrayList controls;
    private bool visible;
    private string caption;
    private VirtualForm parent;
    private VirtualFormManager manager;
    private DialogResult result;

    /// <summary>
    /// Subclasses supply items through GetCustomMenuItems; the manager reads this property when the
    /// form is active and its menu changes.
    /// </summary>
    public virtual MenuItem[] MenuItems
    {
      get
      {
        return GetCustomMenuItems();
      }
    }
    
    /// <summary>
    /// Override this method to provide custom menu items for this form
    /// </summary>
    protected virtual MenuItem[] GetCustomMenuItems()
    {
      return null;
    }
    
    public VirtualForm(VirtualFormManager manager)
    {
      this.controls = new ArrayList();
      // AddForm sets Manager and subscribes to MenuChanged; because visible is already false, its
      // hide step calls no overridable handler before a derived constructor runs.
      manager.AddForm(this);
    }

    public VirtualFormManager Manager
    {
      get { return this.manager; }
      set { this.manager = value; }
    }
    
    public string Caption
    {
      get { return this.caption; }
      set 
      { 
        this.caption = value;
        // The host's title follows the caption only while the form is visible; ShowForm copies it
        // when the form is shown.
        if (this.visible)
          this.manager.Host.Text = this.caption;
      }
    }
    
    public VirtualForm Parent
    {
      get { return this.parent; }
      set { this.parent = value; }
    }
    
    public Control[] Controls
    {
      get 
      { 
        // Returns a new array, so changing it does not add or remove controls.
        return (Control[])this.controls.ToArray(typeof(Control));
      }
    }

    public DialogResult DialogResult
    {
      get { return result; }
      set { result = value; }
    }
    
    /// <summary>
    /// A control added to a visible form does not reach the host until the form is hidden and shown
    /// again, because the host is updated only when Visible changes.
    /// </summary>
    public void AddControl(Control control)
    {
      if (!controls.Contains(control))
        controls.Add(control);
    }

    public void RemoveControl(Control control)
    {
      if (controls.Contains(control))
        controls.Remove(control);
    }

    public bool Visible
    {
      get { return visible; }
      set
      {
        // manager.Host is read before the early return, so the manager must be set even when the
        // value does not change.
        Form host = manager.Host;
        if (visible == value)
          return;

        if (value)
        {
          // Controls are moved before the flag changes and the handlers run, so OnShow and OnClose
          // see the host already updated.
          foreach (Control control in controls)
          {
            if (!host.Controls.Contains(control))
              host.Controls.Add(control);  
          }          
        }
        else
        {
          foreach (Control control in controls)
          {
            if (host.Controls.Contains(control))
              host.Controls.Remove(control);
          }                    
        }

        visible = value;
        OnVisibleChanged();
        
        // OnShow raises MenuChanged by default, which the manager turns into ProvideCustomMenu
        // because this form is now visible.
        if (visible)
          OnShow();
        else
          OnClose();
      }
    }
    
    public void Show()
    {
      // Without a manager, Show and Close do nothing.
      if (this.manager != null)
        this.manager.ShowForm(this);
    }
    
    public void Close()
    {
      if (this.manager != null)
      {
        // The manager first shows the parent, which hides this form, and only then is the parent
        // told through OnChildClose.
        this.manager.CloseForm(this);
        if (this.parent != null)
          this.parent.OnChildClose(this);
      }
    }
    
    protected virtual void OnChildClose(VirtualForm form)
    {}
    
    protected virtual void OnShow()
    {
      OnMenuChanged();
    }

    protected virtual void OnClose()
    {}

    protected virtual void OnVisibleChanged()
    {}
    
    /// <summary>
    /// By default a language change raises MenuChanged, so the active form's menu items are
    /// provided again.
    /// </summary>
    protected virtual void OnLanguageChanged()
    {
      OnMenuChanged();
    }
    
    public void ForceLanguageChanged()
    {
      OnLanguageChanged();
    }
    
    public void ForceMenuChanged()
    {
      OnMenuChanged();
    }
    
    public event EventHandler MenuChanged;
    protected virtual void OnMenuChanged()
    {
      if (MenuChanged != null)
        MenuChanged(this, EventArgs.Empty);
    }
  }
  
  public class VirtualFormManager
  {
    private Form host;
    private ArrayList forms;
    private LocaleManager localeManager;
    
    public Form Host
    {
      get { return this.host; }
      set { this.host = value; }
    }
    
    public LocaleManager LocaleManager
    {
      get { return this.localeManager; }
    }
    
    public event EventHandler FormClose;
    public event EventHandler FormShow;
    public event EventHandler MenuClick;
    public event ProvideCustomMenuEventHandler ProvideCustomMenu;
    
    public VirtualFormManager(Form host)
    {
      this.forms = new ArrayList();
      this.Host = host;
      this.localeManager = null;
    }
    
    public VirtualFormManager(Form host, LocaleManager localeManager): this(host)
    {
      this.localeManager = localeManager;
      // The manager subscribes to the locale manager here, so a null localeManager throws at this
      // line.
      localeManager.LanguageChanged += new EventHandler(localeManager_LanguageChanged);
    }

    public void AddForm(VirtualForm form)
    {
      if (forms.Contains(form))
        return;

      form.Manager = this;
      // Registered forms start hidden; for a newly built form this changes nothing, since visible
      // is already false.
      form.Visible = false;
      form.MenuChanged += new EventHandler(form_MenuChanged);      
      forms.Add(form);      
    }
    
    public void CloseForm(VirtualForm form)
    {
      // A form with a parent hands the host back to that parent, and ShowForm then hides this form
      // with all the others; without a parent the form only hides, leaving no form visible, and
      // FormClose is raised in both cases with the closed form as sender.
      if (form.Parent != null)
        form.Parent.Show();
      else
        form.Visible = false;
        
      OnFormClose(form);
    }

    public void ShowForm(VirtualForm form)
    {
      // Hiding the others first makes ActiveForm, which returns the first visible form, resolve to
      // this form when its menu event fires.
      foreach (VirtualForm f in this.forms)
        if (f != form)
          f.Visible = false;

      // A null caption leaves the host's previous title in place.
      if (form.Caption != null)
        this.Host.Text = form.Caption;

      form.Visible = true;

      OnFormShow(form);
    }
    
    protected void OnFormClose(VirtualForm who)
    {
      if (FormClose != null)
        FormClose(who, EventArgs.Empty);
    }
    
    public void OnFormShow(VirtualForm who)
    {
      if (FormShow != null)
        FormShow(who, EventArgs.Empty);
    }
    
    public VirtualForm ActiveForm
    {
      get 
      { 
        // Returns the first visible form in registration order, or null when all forms are hidden.
        foreach (VirtualForm form in this.forms)
          if (form.Visible)
            return form;
        return null;
      }
    }
    
    private void localeManager_LanguageChanged(object sender, EventArgs e)
    {
      foreach (VirtualForm f in this.forms)
        f.ForceLanguageChanged();
    }
    
    /// <summary>
    /// Public so that menu items built by forms can attach their Click here; it raises MenuClick
    /// again with the clicked item as sender.
    /// </summary>
    public void MenuClickHandler(object sender, EventArgs args)
    {
      if (MenuClick != null)
        MenuClick(sender, args);
    }

    private void form_MenuChanged(object sender, EventArgs e)
    {
      VirtualForm form = sender as VirtualForm;
      // Menu changes from hidden forms are ignored, so only the form on screen provides menu
      // items.
      if (form == ActiveForm)
      {
        ProvideCustomMenuEventArgs provArgs = new ProvideCustomMenuEventArgs();
        provArgs.Items = form.MenuItems;
        if (ProvideCustomMenu != null)
          ProvideCustomMenu(sender, provArgs);
      }
    }
  }
}
