/*
 * Keeps configs in a static dictionary keyed by type; GetConfig builds, fills and stores one on a
 * miss and casts the stored one on a hit.
 */
using System;
using System.Collections.Generic;

namespace QuabeRex
{
    /// <summary>One filled instance per config class, made on first use.</summary>
    public static class ConfigUtils
    {
        private static readonly Dictionary<Type, IConfig> _configs = new Dictionary<Type, IConfig>();

        public static T GetConfig<T>() where T : IConfig, new()
        {
            IConfig config;
            if (!_configs.TryGetValue(typeof(T), out config))
            {
                config = new T();
                config.Fill();
                // Cached only after Fill returns, so if Fill throws nothing is cached.
                _configs[typeof(T)] = config;
            }
            return (T)config;
        }
    }
}
