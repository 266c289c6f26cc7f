using System.IO;
using System.Reflection;

namespace Daldevel.Rpc.Serialization
{
    static class ArgumentSerializerExtensions
    {
        public static byte[] SerializeCallIn(this IArgumentSerializer serializer, MethodInfo methodInfo, object[] parameters)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                ParameterInfo[] parameterInfos = methodInfo.GetParameters();

                for (int i = 0; i < parameterInfos.Length; i++)
                {
                    serializer.Serialize(parameters[i], GetValueType(parameterInfos[i]), stream);
                }

                return stream.ToArray();
            }
        }

        public static void DeserializeCallIn(this IArgumentSerializer serializer, MethodInfo methodInfo, byte[] input, object[] parameters)
        {
            using (MemoryStream stream = new MemoryStream(input))
            {
                ParameterInfo[] parameterInfos = methodInfo.GetParameters();

                for (int i = 0; i < parameterInfos.Length; i++)
                {
                    parameters[i] = serializer.Deserialize(GetValueType(parameterInfos[i]), stream);
                }
            }
        }

        public static byte[] SerializeCallOut(this IArgumentSerializer serializer, MethodInfo methodInfo, object result, object[] parameters)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                if (methodInfo.ReturnType != typeof(void))
                {
                    serializer.Serialize(result, methodInfo.ReturnType, stream);
                }

                ParameterInfo[] parameterInfos = methodInfo.GetParameters();

                for (int i = 0; i < parameterInfos.Length; i++)
                {
                    if (parameterInfos[i].ParameterType.IsByRef)
                    {
                        serializer.Serialize(parameters[i], GetValueType(parameterInfos[i]), stream);
                    }
                }

                return stream.ToArray();
            }
        }

        public static object DeserializeCallOut(this IArgumentSerializer serializer, MethodInfo methodInfo, byte[] output, object[] parameters)
        {
            using (MemoryStream stream = new MemoryStream(output))
            {
                object result = null;

                if (methodInfo.ReturnType != typeof(void))
                {
                    result = serializer.Deserialize(methodInfo.ReturnType, stream);
                }

                ParameterInfo[] parameterInfos = methodInfo.GetParameters();

                for (int i = 0; i < parameterInfos.Length; i++)
                {
                    if (parameterInfos[i].ParameterType.IsByRef)
                    {
                        parameters[i] = serializer.Deserialize(GetValueType(parameterInfos[i]), stream);
                    }
                }

                return result;
            }
        }

        private static System.Type GetValueType(ParameterInfo parameterInfo)
        {
            return parameterInfo.ParameterType.IsByRef ? parameterInfo.ParameterType.GetElementType() : parameterInfo.ParameterType;
        }
    }
}
