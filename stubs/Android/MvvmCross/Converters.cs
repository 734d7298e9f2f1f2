// Stand-in of MvvmCross's binding types (modes, target bindings, value converters, the Visibility plugin): written from the callers in this repo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.UI;

namespace MvvmCross.Binding
{
    public enum MvxBindingMode { Default, TwoWay, OneWay, OneTime, OneWayToSource }
}

namespace MvvmCross.UI
{
    public enum MvxVisibility { Visible, Collapsed, Hidden }
}

namespace MvvmCross.Binding.Bindings.Target
{
    /// <summary>One bound property of a view: takes values from the source, reports edits made on the view.</summary>
    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetValueType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object value);
        event EventHandler<object> ValueChanged;
    }

    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        public abstract Type TargetValueType { get; }
        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public abstract void SetValue(object value);
        public event EventHandler<object> ValueChanged;
        protected void FireValueChanged(object value) => ValueChanged?.Invoke(this, value);
        public virtual void Dispose() { }
    }

    public abstract class MvxTargetBinding<TTarget, TValue> : MvxTargetBinding where TTarget : class
    {
        protected MvxTargetBinding(TTarget target)
        {
            Target = target;
        }

        /// <summary>
        /// The target is held by a strong reference here, whereas MvvmCross keeps its binding
        /// targets weakly, so Target there can become null once the view is collected.
        /// </summary>
        protected TTarget Target { get; }

        public override Type TargetValueType => typeof(TValue);

        public override void SetValue(object value) => SetValue((TValue)MvxValueCoercion.To(value, typeof(TValue)));

        protected abstract void SetValue(TValue value);
    }

    /// <summary>Turns a bound value into the type a view property or a source property takes.</summary>
    public static class MvxValueCoercion
    {
        public static object To(object value, Type type)
        {
            if (type == typeof(object) || type.IsInstanceOfType(value))
                return value;
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string))
                return value.ToString();
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsEnum)
                return value is string name ? Enum.Parse(underlying, name) : Enum.ToObject(underlying, value);
            if (value is string text && text.Length == 0 && underlying.IsValueType)
                return Activator.CreateInstance(underlying);
            return Convert.ChangeType(value, underlying, CultureInfo.CurrentCulture);
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterCustomBindingFactory<TView>(string customName, Func<TView, IMvxTargetBinding> creator) where TView : class;
    }

    /// <summary>Custom bindings by name; the factory registered for the most derived view type wins.</summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly List<(Type View, string Name, Func<object, IMvxTargetBinding> Create)> factories = new List<(Type, string, Func<object, IMvxTargetBinding>)>();

        public void RegisterCustomBindingFactory<TView>(string customName, Func<TView, IMvxTargetBinding> creator) where TView : class
            => factories.Add((typeof(TView), customName, view => creator((TView)view)));

        public IMvxTargetBinding Create(object view, string name)
        {
            var matches = factories.Where(f => f.Name == name && f.View.IsInstanceOfType(view)).ToList();
            var best = matches.FirstOrDefault(f => !matches.Any(o => o.View != f.View && f.View.IsAssignableFrom(o.View)));
            return best.Create?.Invoke(view);
        }
    }
}

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert((TFrom)MvxValueCoercion.To(value, typeof(TFrom)), targetType, parameter, culture);

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => ConvertBack((TTo)MvxValueCoercion.To(value, typeof(TTo)), targetType, parameter, culture);

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Converters by name: every creatable IMvxValueConverter of the given assemblies, named after its
    /// class without a leading "Mvx" and a trailing "ValueConverter"/"Converter"; a later assembly wins.
    /// </summary>
    public static class MvxValueConverterRegistry
    {
        private static readonly Dictionary<string, IMvxValueConverter> converters = new Dictionary<string, IMvxValueConverter>();

        public static void Fill(IEnumerable<Assembly> assemblies)
        {
            foreach (var type in assemblies.Distinct().SelectMany(Android.App.AndroidHost.TypesOf))
            {
                if (type.IsAbstract || type.ContainsGenericParameters || !typeof(IMvxValueConverter).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                    continue;
                var name = type.Name.StartsWith("Mvx") ? type.Name.Substring(3) : type.Name;
                foreach (var suffix in new[] { "ValueConverter", "Converter" })
                {
                    if (name.EndsWith(suffix))
                    {
                        name = name.Substring(0, name.Length - suffix.Length);
                        break;
                    }
                }
                converters[name] = (IMvxValueConverter)Activator.CreateInstance(type);
            }
        }

        public static IMvxValueConverter Find(string name)
            => converters.TryGetValue(name, out var converter) ? converter : throw new KeyNotFoundException("No value converter named " + name);
    }
}

namespace MvvmCross.Plugin.Visibility
{
    public abstract class MvxBaseVisibilityValueConverter<T> : MvvmCross.Converters.MvxValueConverter<T, MvxVisibility>
    {
        protected override MvxVisibility Convert(T value, Type targetType, object parameter, CultureInfo culture) => Convert(value, parameter, culture);

        protected abstract MvxVisibility Convert(T value, object parameter, CultureInfo culture);
    }

    /// <summary>Visible for true, a non-empty text, a non-zero number or any other non-null object.</summary>
    public class MvxVisibilityValueConverter : MvxBaseVisibilityValueConverter<object>
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
            => IsVisible(value) ? MvxVisibility.Visible : MvxVisibility.Collapsed;

        internal static bool IsVisible(object value) => value switch
        {
            null => false,
            bool b => b,
            string s => s.Length > 0,
            int i => i != 0,
            long l => l != 0,
            double d => d != 0,
            _ => true,
        };
    }

    public class MvxInvertedVisibilityValueConverter : MvxBaseVisibilityValueConverter<object>
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
            => MvxVisibilityValueConverter.IsVisible(value) ? MvxVisibility.Collapsed : MvxVisibility.Visible;
    }
}
