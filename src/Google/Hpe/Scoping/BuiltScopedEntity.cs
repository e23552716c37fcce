using System.Threading.Tasks;

namespace Google.Hpe.Scoping
{
    /// <summary>
    /// The scope that <see cref="ScopedEntityBuilder{T}.AsyncProvide{TResult}" /> builds.
    /// </summary>
    public class BuiltScopedEntity<T> : Scoped<T>
    {
        public BuiltScopedEntity(Task<T> value) : base(value)
        {
        }
    }
}
