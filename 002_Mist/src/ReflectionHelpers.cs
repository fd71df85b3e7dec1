/*
 * Keeps a map from simple type name to public type, built from every assembly in the app domain in
 * the static constructor and extended whenever a new assembly loads. ResolveType uses this map to
 * walk a chain of identifiers: it starts from a type name and follows fields and properties to the
 * type where the chain ends. GetMethodSignature formats a MethodInfo as readable text, and
 * WriteTypeName spells generic types with the delimiters from a LanguageProfile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Mist
{
    public static class ReflectionHelpers
    {
        /// <summary>
        /// AssemblyLoad is raised on whichever thread loads an assembly, so this map may be written
        /// from several threads.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<string, Type> AutoCompleteTypeMap;

        static ReflectionHelpers()
        {
            AutoCompleteTypeMap = new System.Collections.Concurrent.ConcurrentDictionary<string, Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                ProcessAssemblyTypes(assembly);                   
            }

            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoaded;
        }

        private static void ProcessAssemblyTypes(System.Reflection.Assembly assembly)
        {
            // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot be
            // loaded; GetLoadableTypes then gives only the types that did load.
            foreach (var type in assembly.GetLoadableTypes())
            {
                if (type.IsPublic)
                {
                    // TryAdd keeps the first type seen under a name. A later public type with the
                    // same simple name is ignored, so two types named Color resolve to whichever
                    // one was processed first.
                    AutoCompleteTypeMap.TryAdd(type.Name, type);
                }
            }
        }

        private static void OnAssemblyLoaded(object sender, AssemblyLoadEventArgs args)
        {
            ProcessAssemblyTypes(args.LoadedAssembly);
        }
        
        private static void WriteTypeName(Type type, StringBuilder builder, LanguageProfile profile)
        {
            if (type == typeof(void))
            {
                builder.Append("void");
                return;
            }

            if (type.IsGenericType)
            {
                // Generic type names carry a backtick and an arity, such as List`1. The suffix is
                // cut and the arguments are written recursively, so with the default profile
                // Dictionary<string, List<int>> becomes Dictionary<String, List<Int32>>.
                int index = type.Name.IndexOf('`');
                if (index != -1)
                    builder.Append(type.Name.Substring(0, index));
                else
                    builder.Append(type.Name);

                builder.Append(profile.GenericBegin);
                var args = type.GetGenericArguments();
                for (int i = 0; i < args.Length; i++)
                {
                    var arg = args[i];
                    bool isLast = i == args.Length - 1;

                    WriteTypeName(arg, builder, profile);
                    if (!isLast)
                        builder.Append(", ");
                }
                builder.Append(profile.GenericEnd);
                return;
            }

            // Non-generic types use Name without the namespace; for example, int[] is written as
            // Int32[].
            builder.Append(type.Name);
        }

		public static string GetMethodSignature(MethodInfo method, LanguageProfile profile)
		{
			var signature = new StringBuilder();

            // For the static object.Equals, the result is "static Boolean Equals(Object objA,
            // Object objB)".
            if (method.IsStatic)
                signature.Append("static ");

			WriteTypeName(method.ReturnType, signature, profile);
			signature.Append(" ");
			signature.Append(method.Name);
			signature.Append("(");
			var parameters = method.GetParameters();
			for (int i = 0; i < parameters.Length; i++)
			{
				var param = parameters[i];
				bool isLast = i == parameters.Length - 1;

				WriteTypeName(param.ParameterType, signature, profile);
				signature.Append(" ");
				signature.Append(param.Name);

				if (!isLast)
					signature.Append(", ");
			}
			signature.Append(")");

            return signature.ToString();
		}

        public static Type ResolveType(List<string> identifiersBefore, bool returnLastFoundType)
        { 
            //We need to resolve properties to their type so we can enumerate members
            Type type = null;

            //Keep track of the last valid type that was found
            Type lastFoundType = null;

            // Trace for ["Vector2", "X"]: Vector2 is found in the map, and X is a field of type
            // Single, so the result is Single. Once type becomes null, the next identifier is
            // looked up again as a type name, so the chain restarts from there.
            for (int i = 0; i < identifiersBefore.Count; i++)
            {
                string curPhrase = identifiersBefore[i];

                if (type == null)
                {
                    //Try to resolve the type of the property
                    AutoCompleteTypeMap.TryGetValue(curPhrase, out type);

                    if (type != null)
                        lastFoundType = type;
                }
                else
                {
                    // GetMember finds public members, static or instance. Only the first match is
                    // used, so among overloads the others are ignored.
                    var membersFound = type.GetMember(curPhrase);

                    //Try to get the property's type (obviously ignore methods)
                    if (membersFound.Length > 0)
                    {
                        MemberInfo oneMember = membersFound[0];
                        
                        //Figure out what type of member we found
                        var foundField = oneMember as FieldInfo;
                        var foundProperty = oneMember as PropertyInfo;

                        //Update our progress
                        if (foundField != null)
                        {
                            type = foundField.FieldType;
                            lastFoundType = type;
                        }
                        else if (foundProperty != null)
                        {
                            type = foundProperty.PropertyType;
                            lastFoundType = type;
                        }
                        else //Not supported
                        { 
                            // Methods, events and nested types end the chain here.
                            type = null;
                        }
                    }
                    else //We ran off a cliff ;)
                    {
                        type = null;
                    }
                }
            }

            // For ["Vector2", "Foo"] with no member named Foo, type ends as null but lastFoundType
            // is still Vector2.
            if (returnLastFoundType)
                return lastFoundType;
            return type;
        }
    }
}
