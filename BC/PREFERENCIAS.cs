namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ralsara.ExceptionManagement;

    /// <summary>
    /// Preferencias de un usuario (tabla PREFERENCIAS, una fila por su correo): el edificio, la sala, la zona horaria y el idioma
    /// con que empiezan sus reservas. El país es el del edificio.
    /// </summary>
    [Serializable]
    public partial class PREFERENCIAS
    {
        #region Propiedades

        public string EMAIL_USUARIO { get; set; }
        public int ID_EDIFICIO { get; set; }
        public int ID_SALA { get; set; }
        public int ID_TIME_ZONE { get; set; }
        public int ID_IDIOMA { get; set; }

        private EDIFICIO edificio;
        private SALA sala;
        private TIME_ZONE timeZone;
        private IDIOMA idioma;

        /// <summary>
        /// Edificio preferido: se carga al leerlo; al asignarlo cambia ID_EDIFICIO.
        /// </summary>
        public EDIFICIO EDIFICIO
        {
            get
            {
                if (ID_EDIFICIO > 0 && (edificio == null || edificio.ID_EDIFICIO != ID_EDIFICIO))
                    edificio = new EDIFICIO(ID_EDIFICIO);
                return edificio;
            }
            set
            {
                edificio = value;
                ID_EDIFICIO = value == null ? 0 : value.ID_EDIFICIO;
            }
        }

        /// <summary>
        /// Sala preferida (puede no haberla): se carga al leerla; al asignarla cambia ID_SALA.
        /// </summary>
        public SALA SALA
        {
            get
            {
                if (ID_SALA > 0 && (sala == null || sala.ID_SALA != ID_SALA))
                    sala = new SALA(ID_SALA);
                return sala;
            }
            set
            {
                sala = value;
                ID_SALA = value == null ? 0 : value.ID_SALA;
            }
        }

        /// <summary>
        /// Zona horaria preferida: se carga al leerla; al asignarla cambia ID_TIME_ZONE.
        /// </summary>
        public TIME_ZONE TIME_ZONE
        {
            get
            {
                if (ID_TIME_ZONE > 0 && (timeZone == null || timeZone.ID_TIME_ZONE != ID_TIME_ZONE))
                    timeZone = AccesoDatos.Listar<TIME_ZONE>("SELECT * FROM TIME_ZONE WHERE ID_TIME_ZONE = @p0", ID_TIME_ZONE).FirstOrDefault();
                return timeZone;
            }
            set
            {
                timeZone = value;
                ID_TIME_ZONE = value == null ? 0 : value.ID_TIME_ZONE;
            }
        }

        /// <summary>
        /// Idioma preferido: se carga al leerlo; al asignarlo cambia ID_IDIOMA.
        /// </summary>
        public IDIOMA IDIOMA
        {
            get
            {
                if (ID_IDIOMA > 0 && (idioma == null || idioma.ID_IDIOMA != ID_IDIOMA))
                    idioma = AccesoDatos.Listar<IDIOMA>("SELECT * FROM IDIOMA WHERE ID_IDIOMA = @p0", ID_IDIOMA).FirstOrDefault();
                return idioma;
            }
            set
            {
                idioma = value;
                ID_IDIOMA = value == null ? 0 : value.ID_IDIOMA;
            }
        }

        #endregion

        #region Constructores

        public PREFERENCIAS()
        {
        }

        /// <summary>
        /// Preferencias del usuario con el correo indicado; si no tiene, quedan vacías (sin EMAIL_USUARIO).
        /// </summary>
        public PREFERENCIAS(string email)
        {
            AccesoDatos.Cargar(this, "SELECT * FROM PREFERENCIAS WHERE EMAIL_USUARIO = @p0", email);
        }

        #endregion

        #region Grabación

        /// <summary>
        /// Valida las preferencias y las graba: actualiza las del usuario o, si no tiene, las inserta. Los errores de validación se
        /// lanzan como BusinessException.
        /// </summary>
        public void Guardar()
        {
            List<string> errores = new List<string>();
            if (ID_EDIFICIO <= 0)
                errores.Add("Debe seleccionar el edificio.");
            if (ID_TIME_ZONE <= 0)
                errores.Add("Debe seleccionar la zona horaria.");
            if (ID_IDIOMA <= 0)
                errores.Add("Debe seleccionar el idioma.");
            if (errores.Count > 0)
                throw new BusinessException(string.Join("<br/>", errores));

            object[] valores = { ID_EDIFICIO, ID_SALA > 0 ? (object)ID_SALA : null, ID_TIME_ZONE, ID_IDIOMA, EMAIL_USUARIO };
            if (AccesoDatos.Ejecutar("UPDATE PREFERENCIAS SET ID_EDIFICIO = @p0, ID_SALA = @p1, ID_TIME_ZONE = @p2, ID_IDIOMA = @p3"
                + " WHERE EMAIL_USUARIO = @p4", valores) == 0)
                AccesoDatos.Ejecutar("INSERT INTO PREFERENCIAS (ID_EDIFICIO, ID_SALA, ID_TIME_ZONE, ID_IDIOMA, EMAIL_USUARIO)"
                    + " VALUES (@p0, @p1, @p2, @p3, @p4)", valores);
        }

        /// <summary>
        /// Elimina las preferencias del usuario.
        /// </summary>
        public void Borrar()
        {
            AccesoDatos.Ejecutar("DELETE FROM PREFERENCIAS WHERE EMAIL_USUARIO = @p0", EMAIL_USUARIO);
        }

        #endregion
    }
}
