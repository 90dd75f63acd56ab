/*
 * Reads one typed value from a property store file and always releases the store afterwards.
 * GetProperty validates its arguments, then opens a named store instance through Initialize,
 * fetches the property, and hands it to GetValue for an exact type check and cast. Whatever
 * happens, Close releases the instance by the same name in the finally block.
 */
using System;

using Lannetra.Components.PropertyStore;

using NLog;

namespace Tallatix.InternetUpdate.BL.PropertyStore
{
    internal class PropertyStoreHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Wraps any factory failure in a general Exception that carries the path, so callers see
        /// which store could not be opened.
        /// </summary>
        private static IPropertyStore Initialize(string propertyStorePath, string instanceName)
        {
            if (string.IsNullOrWhiteSpace(propertyStorePath))
            {
                throw new ArgumentNullException(nameof(propertyStorePath));
            }
            if (string.IsNullOrWhiteSpace(instanceName))
            {
                throw new ArgumentNullException(nameof(instanceName));
            }

            try
            {
                return PropertyStoreFactory.CreateInstance(instanceName, propertyStorePath);
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to initialize PropertyStore with path '{propertyStorePath}'", ex);
            }
        }

        public static T GetProperty<T>(string propertyStorePath, string instanceName, string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyStorePath))
            {
                throw new ArgumentNullException(nameof(propertyStorePath));
            }
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }
            if (string.IsNullOrWhiteSpace(instanceName))
            {
                throw new ArgumentNullException(nameof(instanceName));
            }

            try
            {
                // If GetValue gets a null property, its ArgumentNullException is caught below, so
                // a missing property also yields default(T).
                return GetValue<T>(Initialize(propertyStorePath, instanceName).GetProperty(propertyName));
            }
            catch (ArgumentNullException)
            {
                // For example, T = int returns 0 and T = string returns null.
                Logger.Info($"PropertyStore file not found at path '{propertyStorePath}'. Returning default value.");
                return default(T);
            }
            catch (Exception ex)
            {
                // An InvalidCastException from GetValue and failures from Initialize end up here,
                // wrapped with the property name and path.
                throw new Exception($"Failed to get property '{propertyName}' from PropertyStore with path '{propertyStorePath}'", ex);
            }
            finally
            {
                // Runs after the return value is computed and also on every exception path.
                Close(instanceName);
            }
        }

        private static T GetValue<T>(IProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            var propertyType = property.PropertyType;
            // The types must match exactly, so an int property read as long throws.
            if (!propertyType.Equals(typeof(T)))
            {
                throw new InvalidCastException($"Cannot cast property value of type '{propertyType}' to type '{typeof(T)}'.");
            }

            return (T)property.GetValue()?.Value;
        }

        /// <summary>
        /// Swallows every exception, so a failed close cannot replace the result or the exception
        /// from GetProperty.
        /// </summary>
        private static void Close(string instanceName)
        {
            try
            {
                if (instanceName != null)
                {
                    PropertyStoreFactory.CloseInstance(instanceName);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
