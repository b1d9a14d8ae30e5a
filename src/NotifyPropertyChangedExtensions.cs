using System;
using System.Linq.Expressions;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>Raises a property change named by a lambda on the object itself (<c>o => o.Name</c>).</summary>
    internal static class NotifyPropertyChangedExtensions
    {
        public static void NotifyPropertyChanged<T, TProperty>(this T source, Expression<Func<T, TProperty>> property)
            where T : NotifyPropertyChangedBase
        {
            // The body must be a plain member access such as o => o.Name; anything else throws
            // InvalidCastException.
            var member = ((MemberExpression)property.Body).Member;
            // Rebuilt as () => source.Member for the parameterless overload.
            source.NotifyPropertyChanged(Expression.Lambda<Func<TProperty>>(Expression.MakeMemberAccess(Expression.Constant(source), member)));
        }
    }
}
