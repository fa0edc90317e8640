/*
 * Registers dependency properties and attached properties for the owner type given as the type
 * argument, and writes each registered property back through a ref parameter into the caller's
 * field. The overloads without a callback forward null, and the metadata is then built without a
 * change callback.
 */
using System.Windows;

namespace WelviMex.Controls
{
    internal sealed class DependencyPropertyRegistrator<OwnerType>
        where OwnerType : class
    {
        public void Register<T>(string name, ref DependencyProperty property, T defValue)
        {
            Register<T>(name, ref property, defValue, null);
        }
        public void Register<T>(string name, ref DependencyProperty property, T defValue, PropertyChangedCallback changed)
        {
            PropertyMetadata metadata = changed == null ? new PropertyMetadata(defValue) : new PropertyMetadata(defValue, changed);
            // WPF rejects a second registration of the same name on the same owner, so each name
            // should pass through here only once.
            property = DependencyProperty.Register(name, typeof(T), typeof(OwnerType), metadata);
        }
        public void RegisterAttached<T>(string name, ref DependencyProperty property, T defValue)
        {
            RegisterAttached<T>(name, ref property, defValue, null);
        }
        public void RegisterAttached<T>(string name, ref DependencyProperty property, T defValue, PropertyChangedCallback changed)
        {
            PropertyMetadata metadata = changed == null ? new PropertyMetadata(defValue) : new PropertyMetadata(defValue, changed);
            property = DependencyProperty.RegisterAttached(name, typeof(T), typeof(OwnerType), metadata);
        }
        public void OverrideDefaultStyleKey(DependencyProperty propertyKey)
        {
            // The default value is the Type of OwnerType itself; applied to
            // DefaultStyleKeyProperty, this makes WPF look up the theme style keyed by that type.
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(typeof(OwnerType));
            propertyKey.OverrideMetadata(typeof(OwnerType), metadata);
        }
    }
}
