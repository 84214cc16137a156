using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Extensions that name properties through lambda expressions, so names follow renames instead
    /// of living in string literals.
    /// </summary>
    public static class ReflectionExtensions
    {

        /// <summary>
        /// Raises a property changed notification using the given property expression.
        /// </summary>
        /// <typeparam name="T">Type of the property being notified.</typeparam>
        /// <param name="sender">The object raising the event which is usually <c>this</c>.</param>
        /// <param name="propertyAccessExpression">An expression that specifies the property being notified.</param>
        /// <param name="propertyChanged">Invocation list of handlers to be invoked. (This parameter seems to be required to avoid raising events if there is no handler. When leaving this parameter away, the "event.Invoke" method doesn't have the null propagation operator "?." which causes the chance the raise null pointer exceptions.)</param>
        public static void RaisePropertyChanged<T>(this INotifyPropertyChanged sender, Expression<Func<T>> propertyAccessExpression, PropertyChangedEventHandler propertyChanged)
        {
            // https://stackoverflow.com/questions/6145888/how-to-implement-inotifypropertychanged-in-multiple-subclasses
            if (propertyChanged != null)
            {
                // The name is extracted only when a handler exists, so the expression walk is
                // skipped when there are no subscribers. The expression must access a property,
                // otherwise ArgumentException is thrown.
                string propertyName = ReflectionHelper.ExtractPropertyName(propertyAccessExpression);
                PropertyChangedEventArgs propertyChangedEventArgs = new PropertyChangedEventArgs(propertyName);
                // The caller passes the event's current delegate, so a handler removed after that
                // read is still invoked once.
                propertyChanged(sender, propertyChangedEventArgs);
            }
        }

        /// <summary>
        /// Determines whether two specified object instances are equal (strictly).
        /// </summary>
        /// <typeparam name="T">Type of the instances to test for equality.</typeparam>
        /// <param name="param1">An object.</param>
        /// <param name="param2">An object.</param>
        /// <returns><c>true</c> if value type instances are equal or reference type instances are the same reference; otherwise, <c>false</c>.</returns>
        private static bool EqualsStrictly<T>(T param1, T param2)
        {
            // Value types compare with their default equality; reference types only by identity.
            // Two equal but distinct strings therefore count as a change and raise a notification.
            if (typeof(T).IsValueType)
            {
                return EqualityComparer<T>.Default.Equals(param1, param2);
            }
            else
            {
                return ReferenceEquals(param1, param2);
            }
        }

        /// <summary>
        /// Changes the value of a backing field for a value type property and raises a property changed notification.
        /// </summary>
        /// <typeparam name="T">Type of the property being notified.</typeparam>
        /// <param name="sender">The object raising the event which is usually <c>this</c>.</param>
        /// <param name="backingFieldValue">The value of the backing field for the property (gets changed to value of <paramref name="newValue"/> if changed.</param>
        /// <param name="newValue">The new value of the property (that will be assigned to <paramref name="backingFieldValue"/> if changed.</param>
        /// <param name="propertyAccessExpression">An expression that specifies the property being notified.</param>
        /// <param name="propertyChanged">Invocation list of handlers to be invoked. (This parameter seems to be required to avoid raising events if there is no handler. When leaving this parameter away, the "event.Invoke" method doesn't have the null propagation operator "?." which causes the chance the raise null pointer exceptions.)</param>
        /// <returns><c>true</c> if <paramref name="backingFieldValue"/> and <paramref name="newValue"/> are not equal; otherwise, <c>false</c>.</returns>
        public static bool ChangePropertyNotify<T>(this INotifyPropertyChanged sender, ref T backingFieldValue, T newValue, Expression<Func<T>> propertyAccessExpression, PropertyChangedEventHandler propertyChanged)
        {
            // An unchanged value raises no event and returns false.
            if (EqualsStrictly(backingFieldValue, newValue))
            {
                return false;
            }
            // The field is assigned before the event is raised, so handlers already read the new
            // value.
            backingFieldValue = newValue;
            sender.RaisePropertyChanged(propertyAccessExpression, propertyChanged);
            return true;
        }

        /// <summary>
        /// Changes the value of a property by corresponding field and raises a property changed notification if not equal to the new value to set.
        /// </summary>
        /// <typeparam name="T">Type of the property being notified.</typeparam>
        /// <param name="sender">The object raising the event which is usually <c>this</c>.</param>
        /// <param name="backingFieldExpression">An expression that identifies the field the property gets changed to.</param>
        /// <param name="newValue">The new value of the property.</param>
        /// <param name="propertyAccessExpression">An expression that specifies the property being notified.</param>
        /// <param name="propertyChanged">Invocation list of handlers to be invoked.</param>
        /// <returns><c>true</c> if the property was not equal to the new value; otherwise, <c>false</c>.</returns>
        [Obsolete("This method is functionally equivalent to – but significantly less efficient than – the other overload (which accesses the value of the backing field by reference). Use the other overload instead.", true)]
        private static bool ChangePropertyNotify<T>(this INotifyPropertyChanged sender, Expression<Func<T>> backingFieldExpression, T newValue, Expression<Func<T>> propertyAccessExpression, PropertyChangedEventHandler propertyChanged)
        {
            // Reads and writes the field through reflection instead of by reference; the
            // expression must name a field.
            FieldInfo backingField = ReflectionHelper.ExtractFieldInfo(backingFieldExpression);
            T oldValue = (T)backingField.GetValue(sender);
            if (EqualsStrictly(oldValue, newValue))
            {
                return false;
            }
            backingField.SetValue(sender, newValue);
            sender.RaisePropertyChanged(propertyAccessExpression, propertyChanged);
            return true;
        }

        /// <summary>
        /// Gets the value associated with the specified property. 
        /// </summary>
        /// <typeparam name="T">Type of the property to get.</typeparam>
        /// <param name="info">Used to store and retrieve data when serializing and deserializing the property.</param>
        /// <param name="propertyAccessExpression">An expression that specifies the property to get.</param>
        /// <returns>The value of the property with the specified name.</returns>
        /// <exception cref="NotSupportedException">Cannot deserialize the specified property.</exception>
        /// <exception cref="InvalidCastException">The retrieved value cannot be cast to type <typeparamref name="T"/>.</exception>
        /// <seealso cref="System.Runtime.Serialization.SerializationInfo.GetValue(string, Type)"/>
        public static T GetValue<T>(this SerializationInfo info, Expression<Func<T>> propertyAccessExpression)
        {
            string propertyName = ReflectionHelper.ExtractPropertyName(propertyAccessExpression);
            // Throws if no value with this name was stored; the cast throws InvalidCastException
            // when the stored type does not match T.
            T propertyValue = (T)info.GetValue(propertyName, typeof(T));
            return propertyValue;
        }

        /// <summary>
        /// Saves the specified property and its value in a <see cref="System.Runtime.Serialization.SerializationInfo"/> object.
        /// </summary>
        /// <typeparam name="T">Type of the property being notified.</typeparam>
        /// <param name="info">Used to store and retrieve data when serializing and deserializing the property.</param>
        /// <param name="propertyAccessExpression">The property to set the value of.</param>
        /// <seealso cref="System.Runtime.Serialization.SerializationInfo.AddValue(string, object)"/>
        public static void AddValue<T>(this SerializationInfo info, Expression<Func<T>> propertyAccessExpression)
        {
            // The stored name is the property name, so GetValue<T> with the same property
            // expression reads it back.
            string propertyName = ReflectionHelper.ExtractPropertyName(propertyAccessExpression);
            // Compiling the expression on every call is costly; it is done only to read the
            // current property value.
            Func<T> getPropertyValue = propertyAccessExpression.Compile();
            T propertyValue = getPropertyValue();
            info.AddValue(propertyName, propertyValue);
        }
    }
}
