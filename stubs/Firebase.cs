// Stand-in for the Firebase SDK (namespaces Firebase and Firebase.Analytics): plain, not the vendor's code.
// The dependency check reports Available at once; analytics events are logged with their parameters.
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available
    }

    public sealed class FirebaseApp
    {
        // An already completed task.
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string name;
        internal readonly string value;

        public Parameter(string parameterName, string parameterValue)
        {
            name = parameterName;
            value = parameterValue;
        }

        public Parameter(string parameterName, long parameterValue)
        {
            name = parameterName;
            value = parameterValue.ToString(CultureInfo.InvariantCulture);
        }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
            LogEvent(name, new Parameter[0]);
        }

        // Logs "Analytics: <event> name=value ...".
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            StringBuilder line = new StringBuilder("Analytics: ").Append(name);
            if (parameters != null)
            {
                foreach (Parameter parameter in parameters)
                {
                    line.Append(' ').Append(parameter.name).Append('=').Append(parameter.value);
                }
            }
            Debug.Log(line.ToString());
        }
    }
}
