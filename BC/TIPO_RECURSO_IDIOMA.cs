namespace RALVAVEX.GRSalas.BC
{
    using System;

    /// <summary>
    /// Descripción de un tipo de recurso en un idioma (tabla TIPO_RECURSO_IDIOMA).
    /// </summary>
    [Serializable]
    public partial class TIPO_RECURSO_IDIOMA
    {
        #region Propiedades

        /// <summary>
        /// Pairs a resource type with a language; DESC_TIPO_RECURSO holds the text in that
        /// language.
        /// </summary>
        public int ID_TIPO_RECURSO { get; set; }
        public int ID_IDIOMA { get; set; }
        public string DESC_TIPO_RECURSO { get; set; }

        /// <summary>
        /// Idioma de la descripción.
        /// </summary>
        public IDIOMA IDIOMA { get; set; }

        #endregion
    }
}
