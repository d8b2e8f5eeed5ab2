using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace RentaLia.Interfaces
{
    /// <summary>Remembers settings changed for one operation and puts them back afterwards.</summary>
    public interface IConfigReverter
    {
        void Track<TObj, TProp>(TObj target, Expression<Func<TObj, TProp>> property);
        void Revert();
    }

    /// <summary>
    /// Track records a property's current value; Revert writes every recorded value back, the
    /// last tracked first. Properties and fields both work.
    /// </summary>
    public class ConfigReverter : IConfigReverter
    {
        private readonly Stack<Action> _restores = new Stack<Action>();

        public void Track<TObj, TProp>(TObj target, Expression<Func<TObj, TProp>> property)
        {
            if (target == null) return;
            var member = ((MemberExpression)property.Body).Member;
            var value = property.Compile()(target);
            switch (member)
            {
                case PropertyInfo p:
                    _restores.Push(() => p.SetValue(target, value));
                    break;
                case FieldInfo f:
                    _restores.Push(() => f.SetValue(target, value));
                    break;
            }
        }

        public void Revert()
        {
            while (_restores.Count > 0) _restores.Pop()();
        }
    }
}
