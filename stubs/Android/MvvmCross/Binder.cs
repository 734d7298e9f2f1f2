// Stand-in of MvvmCross's Android binding engine: reads local:MvxBind of inflated views and binds them to a data context.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.UI;

namespace MvvmCross.Platforms.Android.Binding
{
    /// <summary>The bindings of the views of one inflated layout against one data context.</summary>
    public class MvxAndroidBindingContext
    {
        /// <summary>Filled by the setup's FillTargetFactories.</summary>
        public static MvxTargetBindingFactoryRegistry TargetFactories { get; set; } = new MvxTargetBindingFactoryRegistry();

        private readonly List<MvxViewBinding> bindings = new List<MvxViewBinding>();
        private object dataContext;

        public object DataContext
        {
            get => dataContext;
            set
            {
                dataContext = value;
                foreach (var binding in bindings)
                    binding.Attach(value);
            }
        }

        /// <summary>Binds every view of a freshly inflated tree that has a local:MvxBind attribute.</summary>
        public void BindTree(View root)
        {
            foreach (var view in AndroidHost.Descendants(root).ToList())
                if (view.XmlAttributes.TryGetValue("local:MvxBind", out var description))
                    Bind(view, description);
        }

        /// <summary>Binds a view by its MvxBind text, e.g. "Text Email, Mode=TwoWay; Click LoginCommand"; a part that cannot bind is reported and skipped.</summary>
        public void Bind(View view, string description)
        {
            foreach (var part in Split(description, ';').Where(p => p.Trim().Length > 0))
            {
                try
                {
                    var pieces = Split(part, ',');
                    var head = pieces[0].Trim();
                    var space = head.IndexOf(' ');
                    var binding = new MvxViewBinding(view, space < 0 ? head : head.Substring(0, space), space < 0 ? "" : head.Substring(space + 1).Trim());
                    foreach (var option in pieces.Skip(1).Select(o => o.Split('=', 2)))
                    {
                        var value = option.Length > 1 ? option[1].Trim().Trim('\'', '"') : null;
                        // Only Mode, Converter and ConverterParameter are read, and any other
                        // option such as FallbackValue is silently ignored, whereas MvvmCross's
                        // binding syntax honors it. ConverterParameter stays text with its quotes
                        // stripped even when it looks like a number or bool, where MvvmCross
                        // parses such literals.
                        switch (option[0].Trim())
                        {
                            case "Mode": binding.Mode = Enum.Parse<MvxBindingMode>(value); break;
                            case "Converter": binding.Converter = MvxValueConverterRegistry.Find(value); break;
                            case "ConverterParameter": binding.ConverterParameter = value; break;
                        }
                    }
                    bindings.Add(binding);
                    binding.Attach(dataContext);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("MvxBind: " + view.GetType().Name + " \"" + part.Trim() + "\": " + ex.Message);
                }
            }
        }

        public void ClearAllBindings()
        {
            foreach (var binding in bindings)
                binding.Dispose();
            bindings.Clear();
        }

        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var start = 0;
            var quote = '\0';
            for (var i = 0; i < text.Length; i++)
            {
                if (quote != '\0')
                    quote = text[i] == quote ? '\0' : quote;
                else if (text[i] == '\'' || text[i] == '"')
                    quote = text[i];
                else if (text[i] == separator)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }
    }

    /// <summary>One target of a view bound to one source path, through an optional converter.</summary>
    internal sealed class MvxViewBinding : IDisposable
    {
        private readonly IMvxTargetBinding target;
        private readonly string path;
        private readonly string description;
        private MvxSourcePath source;
        private bool pushing;

        public MvxViewBinding(View view, string targetName, string path)
        {
            this.path = path;
            description = view.GetType().Name + "." + targetName + " <- " + path;
            target = MvxAndroidBindingContext.TargetFactories.Create(view, targetName) ?? MvxViewTargetBinding.Create(view, targetName)
                ?? throw new ArgumentException("No binding target " + targetName + " on " + view.GetType().Name);
            target.ValueChanged += TargetValueChanged;
        }

        public MvxBindingMode Mode { get; set; }
        public IMvxValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        private MvxBindingMode EffectiveMode => Mode == MvxBindingMode.Default ? target.DefaultMode : Mode;

        public void Attach(object dataContext)
        {
            source?.Dispose();
            source = null;
            if (dataContext == null)
                return;
            var mode = EffectiveMode;
            source = new MvxSourcePath(dataContext, path, mode == MvxBindingMode.OneWay || mode == MvxBindingMode.TwoWay ? Push : null);
            if (mode != MvxBindingMode.OneWayToSource)
                Push(source.Value);
        }

        private void Push(object value)
        {
            pushing = true;
            try
            {
                target.SetValue(Converter == null ? value : Converter.Convert(value, target.TargetValueType, ConverterParameter, CultureInfo.CurrentUICulture));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("MvxBind: " + description + ": " + ex.Message);
            }
            finally
            {
                pushing = false;
            }
        }

        private void TargetValueChanged(object sender, object value)
        {
            var mode = EffectiveMode;
            if (pushing || source == null || (mode != MvxBindingMode.TwoWay && mode != MvxBindingMode.OneWayToSource))
                return;
            try
            {
                source.SetValue(Converter == null ? value : Converter.ConvertBack(value, typeof(object), ConverterParameter, CultureInfo.CurrentUICulture));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("MvxBind: " + description + " (back): " + ex.Message);
            }
        }

        public void Dispose()
        {
            source?.Dispose();
            target.ValueChanged -= TargetValueChanged;
            target.Dispose();
        }
    }

    /// <summary>A dotted property path ("User.Name", "." for the object itself) watched through INotifyPropertyChanged.</summary>
    internal sealed class MvxSourcePath : IDisposable
    {
        private readonly object root;
        private readonly string[] names;
        private readonly Action<object> changed;
        private readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();

        public MvxSourcePath(object root, string path, Action<object> changed)
        {
            this.root = root;
            this.changed = changed;
            // The path is split only on dots, so an indexed step such as "Items[0]" is looked up
            // as a property of that whole name and yields null, whereas MvvmCross's source paths
            // understand indexers.
            names = path.Split('.', StringSplitOptions.RemoveEmptyEntries);
            if (changed != null)
                Subscribe();
        }

        public object Value => Walk(names.Length);

        public void SetValue(object value)
        {
            var owner = Walk(names.Length - 1);
            var property = names.Length == 0 || owner == null ? null : owner.GetType().GetProperty(names[^1]);
            if (property != null && property.CanWrite)
                property.SetValue(owner, MvxValueCoercion.To(value, property.PropertyType));
        }

        private object Walk(int count)
        {
            var current = root;
            for (var i = 0; i < count && current != null; i++)
                current = Get(current, names[i]);
            return current;
        }

        private static object Get(object owner, string name)
        {
            var type = owner.GetType();
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null)
                return property.GetValue(owner);
            return type.GetField(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(owner);
        }

        private void Subscribe()
        {
            Unsubscribe();
            var current = root;
            for (var i = 0; i < names.Length && current != null; i++)
            {
                var name = names[i];
                if (current is INotifyPropertyChanged notifying)
                {
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                        {
                            Subscribe();
                            changed(Value);
                        }
                    };
                    notifying.PropertyChanged += handler;
                    subscriptions.Add((notifying, handler));
                }
                current = Get(current, name);
            }
        }

        private void Unsubscribe()
        {
            foreach (var (source, handler) in subscriptions)
                source.PropertyChanged -= handler;
            subscriptions.Clear();
        }

        public void Dispose() => Unsubscribe();
    }

    /// <summary>The built-in targets: view events bound to commands, visibility, editable text and checks, any other view property by name.</summary>
    internal sealed class MvxViewTargetBinding : MvxTargetBinding
    {
        private readonly Type valueType;
        private readonly Action<object> set;
        private readonly bool twoWay;

        private MvxViewTargetBinding(Type valueType, Action<object> set, bool twoWay = false)
        {
            this.valueType = valueType;
            this.set = set;
            this.twoWay = twoWay;
        }

        public override Type TargetValueType => valueType;
        public override MvxBindingMode DefaultMode => twoWay ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;
        public override void SetValue(object value) => set(value);

        public static void Execute(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }

        public static IMvxTargetBinding Create(View view, string name)
        {
            ICommand command = null;
            MvxViewTargetBinding binding;
            switch (name)
            {
                // The command is checked with CanExecute only when the view is clicked, and the
                // view's Enabled state is never updated from it, whereas MvvmCross's Click binding
                // enables and disables the view as CanExecuteChanged fires.
                case "Click":
                    view.Click += (s, e) => Execute(command, null);
                    return new MvxViewTargetBinding(typeof(ICommand), v => command = v as ICommand);
                case "LongClick":
                    view.LongClick += (s, e) => Execute(command, null);
                    return new MvxViewTargetBinding(typeof(ICommand), v => command = v as ICommand);
                case "Visibility":
                    return new MvxViewTargetBinding(typeof(object), v => view.Visibility = v switch
                    {
                        ViewStates states => states,
                        MvxVisibility.Collapsed => ViewStates.Gone,
                        MvxVisibility.Hidden => ViewStates.Invisible,
                        MvxVisibility => ViewStates.Visible,
                        _ => Plugin.Visibility.MvxVisibilityValueConverter.IsVisible(v) ? ViewStates.Visible : ViewStates.Gone,
                    });
                case "Visible":
                case "Hidden":
                    return new MvxViewTargetBinding(typeof(bool), v => view.Visibility
                        = Plugin.Visibility.MvxVisibilityValueConverter.IsVisible(v) == (name == "Visible") ? ViewStates.Visible : ViewStates.Gone);
                case "Text" when view is TextView textView:
                    binding = new MvxViewTargetBinding(typeof(string), v => { if (textView.Text != (v?.ToString() ?? "")) textView.Text = v?.ToString() ?? ""; }, view is EditText);
                    if (view is EditText)
                        textView.TextChanged += (s, e) => binding.FireValueChanged(textView.Text);
                    return binding;
                case "Checked" when view is CompoundButton button:
                    binding = new MvxViewTargetBinding(typeof(bool), v => button.Checked = (bool)MvxValueCoercion.To(v, typeof(bool)), true);
                    button.CheckedChange += (s, e) => binding.FireValueChanged(button.Checked);
                    return binding;
            }
            var property = view.GetType().GetProperty(name);
            if (property == null || !property.CanWrite)
                return null;
            var changedEvent = view.GetType().GetEvent(name + "Changed");
            binding = new MvxViewTargetBinding(property.PropertyType, v => property.SetValue(view, MvxValueCoercion.To(v, property.PropertyType)), changedEvent != null);
            changedEvent?.AddEventHandler(view, (EventHandler)((s, e) => binding.FireValueChanged(property.GetValue(view))));
            return binding;
        }
    }
}
