/*
 * Saves and loads the settings-window and main-window data models as one two-element list written
 * with BinaryFormatter, by default to the per-user configuration file path given by the running
 * application's UserConfigManager. SerializeData writes the settings model first and the
 * main-window model second, and DeserializeData reads them back by those same positions, so the
 * two methods must keep the same order. On reading, every type name in the stream goes through
 * ConfigSerializationBinder, which raises SerializationException for any type it cannot resolve or
 * does not allow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace TdcGUI
{
    public static class DataSerializer
    {
        public static void SerializeData(ref SettingsDataModel settingsWinModel, ref MainWinDataModel mainWinModel,
            string fullPath = null)
        {
            TdcGUIApp application = System.Windows.Application.Current as TdcGUIApp;

            // With no path given, the per-user configuration file is used. FileMode.Create
            // truncates any existing file. The stream is disposed on leaving, also when
            // serializing throws.
            using FileStream file = new FileStream(string.IsNullOrEmpty(fullPath) ? application.UserConfigManager.GetUserConfigFullPath() : fullPath, FileMode.Create,
                FileAccess.Write);

            // The position in this list is what DeserializeData relies on: index 0 holds the
            // settings model and index 1 the main-window model.
            var data = new List<object>()
            {
                settingsWinModel,
                mainWinModel
            };

            // Serialization Staff
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(file, data);
            // The file is closed here, before the method returns; the dispose at the end of the
            // using scope then has no further effect.
            file.Close();
        }

        public static void DeserializeData(out SettingsDataModel settingsWinModel,
            out MainWinDataModel mainWinModel, string fullPath = null)
        {
            TdcGUIApp application = System.Windows.Application.Current as TdcGUIApp;
            
            string data_file_name = string.IsNullOrEmpty(fullPath) ? application.UserConfigManager.GetUserConfigFullPath() : fullPath;

            BinaryFormatter bf = new BinaryFormatter();
            // The binder must be set before Deserialize is called, so that every type named in the
            // stream is checked by BindToType.
            bf.Binder = new ConfigSerializationBinder();
            using FileStream file = new FileStream(data_file_name, FileMode.Open, FileAccess.Read);

            // An empty file raises an IOException instead of a serialization error; the stream
            // is disposed on this path too.
            if (file.Length == 0)
            {
                throw new IOException("configuration file is empty");
            }

            // With 'as', a root object that is not a List<object> gives null, and the indexing
            // below then throws NullReferenceException; a list with fewer than two elements throws
            // ArgumentOutOfRangeException.
            var ser = bf.Deserialize(file) as List<object>;

            // An element of another type becomes null here instead of throwing, so callers can
            // receive a null model.
            settingsWinModel = ser[0] as SettingsDataModel;
            mainWinModel = ser[1] as MainWinDataModel;

            file.Close();
        }

        /// <summary>
        /// Restricts the types that can be read back from a configuration file to the
        /// application's own data types and plain system values and collections.
        /// </summary>
        private sealed class ConfigSerializationBinder : SerializationBinder
        {
            private static readonly Assembly[] TrustedAssemblies =
            {
                typeof(SettingsDataModel).Assembly,
                typeof(Util.TimeDouble).Assembly,
                typeof(NIGraph.DataModel).Assembly
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // throwOnError is false, so an unresolvable name gives null; a null type and a
                // type that is not allowed end in the same SerializationException.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Type not allowed in configuration file: " + typeName);
                }

                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, recursively: int[][] reduces to int[]
                // and then to int.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                // Types declared in any of the listed assemblies are accepted with no further
                // check.
                if (Array.IndexOf(TrustedAssemblies, type.Assembly) >= 0)
                {
                    return true;
                }

                // Any remaining type outside the core library (the assembly of object) is refused,
                // and so is every delegate type, wherever it is declared.
                if (type.Assembly != typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(type))
                {
                    return false;
                }

                // Core-library types declared directly in System, such as System.Int32 or
                // System.String, pass, except the delegate serialization holder.
                if (type.Namespace == "System")
                {
                    return type.FullName != "System.DelegateSerializationHolder";
                }

                // Any other core-library type passes only if it is in System.Collections.Generic
                // and its name does not begin with ComparisonComparer; other namespaces such as
                // System.IO are refused.
                return type.Namespace == "System.Collections.Generic"
                       && !type.Name.StartsWith("ComparisonComparer", StringComparison.Ordinal);
            }
        }
    }
}
