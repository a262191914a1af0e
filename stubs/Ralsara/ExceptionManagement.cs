// Sustituto de la librería corporativa Ralsara (Ralsara.ExceptionManagement): la excepción de reglas de negocio,
// cuyo Message es el texto que las páginas muestran al usuario.
namespace Ralsara.ExceptionManagement
{
    using System;

    [Serializable]
    public class BusinessException : Exception
    {
        public BusinessException(string mensaje) : base(mensaje)
        {
        }
    }
}
