/*
 * Builds Refit clients for the API interface T against one base address and keeps one client per
 * Fusillade priority: background, user-initiated and speculative. Each client is made on first
 * use, through a rate-limited handler at its priority over a new HttpClientHandler, and is then
 * reused. GetApi maps a priority to its cached client and gives the user-initiated one for any
 * other value.
 */
using System;
using System.Net.Http;
using Fusillade;
using Refit;
using TelraNia.Interfaces;

namespace TelraNia.Services
{
    public class ApiService<T> : IApiService<T>
    {
        Func<HttpMessageHandler, T> createClient;
        Lazy<T> background, userInitiated, speculative;

        public ApiService(string apiBaseAddress)
        {
            // Shared factory in which only the message handler varies by priority; Multi sends a
            // collection parameter as a repeated key, for example ids=1&ids=2.
            createClient = messageHandler => RestService.For<T>(new HttpClient(messageHandler)
            {
                BaseAddress = new Uri(apiBaseAddress)
            }, new RefitSettings
            {
                CollectionFormat = CollectionFormat.Multi,
                ContentSerializer = new NewtonsoftJsonContentSerializer()
            });
        }

        /// <summary>
        /// The Lazy is created on first access and holds the built client, so later reads return
        /// the same instance.
        /// </summary>
        T Background =>
            (background ?? (background = new Lazy<T>(()
                => createClient(new
                     RateLimitedHttpMessageHandler(
                        new HttpClientHandler(),
                            Priority.Background))))).Value;

        T UserInitiated =>
            (userInitiated ?? (userInitiated = new Lazy<T>(()
                => createClient(new
                    RateLimitedHttpMessageHandler(
                        new HttpClientHandler(),
                            Priority.UserInitiated))))).Value;

        T Speculative =>
            (speculative ?? (speculative = new Lazy<T>(()
                => createClient(new
                    RateLimitedHttpMessageHandler(
                        new HttpClientHandler(),
                            Priority.Speculative))))).Value;

        public T GetApi(Priority priority)
        {

            switch (priority)
            {
                case Priority.Background:
                    return Background;
                case Priority.UserInitiated:
                    return UserInitiated;
                case Priority.Speculative:
                    return Speculative;
                // Any priority other than the three above falls back to the user-initiated client.
                default:
                    return UserInitiated;
            }
        }
    }
}
