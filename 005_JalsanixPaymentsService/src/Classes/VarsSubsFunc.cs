/*
 * Holds an extension that adds SwaggerBasicAuthMiddleware to the pipeline, and a nested generator
 * of random passwords drawn from a fixed character set.
 */
using Microsoft.AspNetCore.Builder;
using Jalsanix.Payments.Service.Middlewares;
using System.Security.Cryptography;

namespace Jalsanix.Payments.Service.Classes
{
    public static class VarsSubsFunc
    {
        /// <summary>
        /// Swagger Authorized
        /// </summary>
        /// <param name="builder"></param>
        /// <returns></returns>
        public static IApplicationBuilder UseSwaggerAuthorized(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<SwaggerBasicAuthMiddleware>();
        }

        public static class PasswordGenerator
        {
            private const string Chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!@#$%^&*()-_=+[]{}<>?";

            public static string Generate(int length = 16)
            {
                // Lengths below 8 throw; the default is 16.
                if (length < 8) throw new ArgumentException("Password demasiado corto");

                var data = new byte[length];
                RandomNumberGenerator.Fill(data);

                var chars = new char[length];
                for (int i = 0; i < length; i++)
                {
                    // Each cryptographically random byte is reduced modulo the alphabet size to
                    // pick one character, so the output length equals the requested length.
                    chars[i] = Chars[data[i] % Chars.Length];
                }

                return new string(chars);
            }
        }
    }
}
