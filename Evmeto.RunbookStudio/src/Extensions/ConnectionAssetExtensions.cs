/*
 * Brings a connection asset's stored field values in line with its connection type: each declared
 * field's value is converted to the field's declared type and back to text, and any declared field
 * missing from the asset is added with a default.
 */
using System;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Extensions
{
    public static class ConnectionAssetExtensions
    {
        public static void CleanFieldValues(this ConnectionAsset connectionAsset, ConnectionTypeAsset connectionType)
        {
            EnsureThat.Ensure.Any.IsNotNull(connectionAsset, nameof(connectionAsset));
            EnsureThat.Ensure.Any.IsNotNull(connectionType, nameof(connectionType));

            foreach (ConnectionField connectionField in connectionType.Fields)
            {
                // A type name that cannot be resolved falls back to string, so the value stays
                // plain text.
                Type type = Type.GetType(connectionField.TypeName) ?? typeof(string);
                if (connectionAsset.FieldValues.TryGetValue(connectionField.Name, out ConnectionFieldValue connectionFieldValue))
                {
                    connectionFieldValue.Value = connectionFieldValue.Value.ChangeTypeTo(type).ToSafeString();
                }
                else
                {
                    string defaultValue = type.GetDefaultValue().ToSafeString();
                    // Fields stored on the asset but not declared by the type are left untouched,
                    // since the loop only visits declared fields.
                    connectionAsset.FieldValues[connectionField.Name] = new ConnectionFieldValue(connectionField.Name, defaultValue);
                }
            }
        }
    }
}
