using System;
using System.IdentityModel.Tokens.Jwt;
using System.Reflection;

namespace Rocket.Prinefen.Common.Utilities
{
    public static class CommonMethods
    {
        /// <summary>
        /// Creates an instance of a class, public or not, by its assembly and class name
        /// </summary>
        public static T CreateObject<T>(string assembly, string className)
        {
            // className has to be the full type name, namespace included. The true argument makes
            // a missing type throw instead of returning null.
            Type type = Assembly.Load(assembly).GetType(className, true);
            // The true argument lets a non-public parameterless constructor be used. The cast
            // throws if the created type is not a T.
            return (T)Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// Reads a JWT without validating it (its expiry is ValidTo)
        /// </summary>
        public static JwtSecurityToken ReadJWT(string jwt)
        {
            // The signature and lifetime are not checked here, and a string that is not a
            // well-formed JWT throws.
            return new JwtSecurityTokenHandler().ReadJwtToken(jwt);
        }
    }
}
