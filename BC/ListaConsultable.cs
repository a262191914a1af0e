namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Resultado de una búsqueda que las páginas tratan como IQueryable (OrderBy, Count) y enlazan a una rejilla con paginación,
    /// que necesita una colección (ICollection).
    /// </summary>
    public class ListaConsultable<T> : List<T>, IQueryable<T>
    {
        private readonly IQueryable<T> consulta;

        public ListaConsultable(IEnumerable<T> elementos) : base(elementos)
        {
            consulta = new EnumerableQuery<T>(ToArray());
        }

        public Type ElementType { get { return typeof(T); } }
        public Expression Expression { get { return consulta.Expression; } }
        public IQueryProvider Provider { get { return consulta.Provider; } }
    }

    public static class ListaConsultable
    {
        public static ListaConsultable<T> Crear<T>(IEnumerable<T> elementos)
        {
            return new ListaConsultable<T>(elementos);
        }
    }
}
