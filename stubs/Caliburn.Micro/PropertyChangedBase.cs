// Stand-in for Caliburn.Micro 3.x PropertyChangedBase: raises PropertyChanged by name or by property expression.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Caliburn.Micro
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>NotifyOfPropertyChange(() => Name) raises the change of Name.</summary>
        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            NotifyOfPropertyChange(((MemberExpression)body).Member.Name);
        }
    }
}
