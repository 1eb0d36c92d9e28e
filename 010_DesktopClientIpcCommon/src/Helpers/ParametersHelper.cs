/*
 * Converts loosely typed call arguments to the declared parameter types. Each value is paired with
 * the type at the same index and converted by DefaultValueConverter using the given JSON settings.
 */
using DesktopClient.Ipc.Common.Services;
using Newtonsoft.Json;
using System;

namespace DesktopClient.Ipc.Common.Helpers;

public static class ParametersHelper
{
    public static object[] ConvertToTypedParameters(Type[] parameterTypes, object[] parameters, JsonSerializerSettings jsonSerializerSettings)
    {
        if (parameterTypes.Length != parameters.Length)
        {
            throw new ArgumentException("Array missmatch");
        }

        object[] typedParameters = new object[parameterTypes.Length];

        for (int i = 0; i < parameters.Length; i++)
        {
            // Any argument that cannot be converted aborts the whole call with
            // InvalidCastException.
            if (!DefaultValueConverter.TryConvert(parameters[i], parameterTypes[i], out var typedparameter, jsonSerializerSettings))
            {
                throw new InvalidCastException();
            }

            typedParameters[i] = typedparameter!;
        }

        return typedParameters;
    }
}
