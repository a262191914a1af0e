public partial class ExportarLogOperacionesSalas
{
    protected global::Includes_Toolbar ToolbarBusqueda;
    protected global::Includes_DatePickerJQ dpFechaInicio;
    protected global::Includes_DatePickerJQ dpFechaFin;
}
