#pragma warning disable 1591

/// <summary>
/// TipoRecurso class.
/// </summary>
/// <remarks>
/// Auto-generated partial class.
/// </remarks>
public partial class TipoRecurso {
    
    /// <summary>
    /// ToolbarEdicion control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected Includes_Toolbar ToolbarEdicion;
    
    /// <summary>
    /// txtCodigo control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected Includes_Controles_RalsaraTexto txtCodigo;
    
    /// <summary>
    /// chkBaja control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.WebControls.CheckBox chkBaja;
    
    /// <summary>
    /// grdDescripcion control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.WebControls.GridView grdDescripcion;
    
    /// <summary>
    /// Profile property.
    /// </summary>
    /// <remarks>
    /// Auto-generated property.
    /// </remarks>
    protected global::System.Web.Profile.DefaultProfile Profile {
        get {
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    /// <summary>
    /// ApplicationInstance property.
    /// </summary>
    /// <remarks>
    /// Auto-generated property.
    /// </remarks>
    protected Global ApplicationInstance {
        get {
            return ((Global)(this.Context.ApplicationInstance));
        }
    }
}

#pragma warning restore 1591
