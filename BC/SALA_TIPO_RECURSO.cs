namespace RALVAVEX.GRSalas.BC
{
    using System;

    /// <summary>
    /// Tipo de recurso que ofrece una sala (tabla SALA_TIPO_RECURSO), con el correo del responsable que aprueba sus reservas.
    /// </summary>
    [Serializable]
    public partial class SALA_TIPO_RECURSO
    {
        #region Propiedades

        public int ID_SALA { get; set; }
        public int ID_TIPO_RECURSO { get; set; }
        public string EMAIL_RESPONSABLE { get; set; }

        #endregion
    }
}
