using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    /// <summary>
    /// The settings found while solving types: each key (a type variable or type expression) is set to a type expression.
    /// </summary>
    public class SymSettingList
    {
        private readonly Dictionary<MathInfo, MathInfo> settings = new Dictionary<MathInfo, MathInfo>();
        private readonly bool ignoreDuplicateKeys;

        /// <param name="ignoreDuplicateKeys">True: adding a key that is already set keeps the first setting. False: it is an error.</param>
        public SymSettingList(bool ignoreDuplicateKeys)
        {
            this.ignoreDuplicateKeys = ignoreDuplicateKeys;
        }

        public SymSettingList(SymSettingList settingList)
        {
            ignoreDuplicateKeys = settingList.ignoreDuplicateKeys;
            settings = new Dictionary<MathInfo, MathInfo>(settingList.settings);
        }

        public MathInfo this[MathInfo key]
        {
            get { return settings[key]; }
            set { settings[key] = value; }
        }

        public IEnumerable<MathInfo> Keys
        {
            get { return settings.Keys; }
        }

        public IEnumerable<MathInfo> Values
        {
            get { return settings.Values; }
        }

        public bool ContainsKey(MathInfo key)
        {
            return settings.ContainsKey(key);
        }

        public void Add(MathInfo key, MathInfo value)
        {
            if (ignoreDuplicateKeys)
            {
                settings.TryAdd(key, value);
            }
            else
            {
                settings.Add(key, value);
            }
        }

        public void Clear()
        {
            settings.Clear();
        }

        /// <summary>
        /// Replaces each sub expression that is a key by its setting. When recursive is true the settings are
        /// substituted in the replacements too (a key is not expanded inside its own setting).
        /// </summary>
        public MathInfo MakeSubstitutions(MathInfo expr, bool recursive, ITypeComparer typeComparer)
        {
            var result = Substitute(expr, recursive, new HashSet<MathInfo>());
            return result == expr ? expr : result.Flatten();
        }

        /// <summary>
        /// Replaces each sub expression that is a key by its setting, once (the settings are not substituted again).
        /// </summary>
        public MathInfo MakeDirectSubstitutions(MathInfo expr)
        {
            return Substitute(expr, false, new HashSet<MathInfo>());
        }

        /// <summary>
        /// The key is now known to be the value: replace it in every other setting.
        /// </summary>
        public void MakeSettingReplacements(MathInfo key, MathInfo value, ITypeComparer typeComparer)
        {
            foreach (var settingKey in settings.Keys.ToList())
            {
                if (settingKey.Equals(key))
                {
                    continue;
                }
                var setting = settings[settingKey];
                var newSetting = setting.ReplaceMatching(key, value);
                if (newSetting != setting)
                {
                    settings[settingKey] = newSetting.Flatten();
                }
            }
        }

        private MathInfo Substitute(MathInfo expr, bool recursive, HashSet<MathInfo> inProgress)
        {
            if (settings.TryGetValue(expr, out var setting) && !inProgress.Contains(expr))
            {
                if (!recursive)
                {
                    return setting;
                }
                inProgress.Add(expr);
                var result = Substitute(setting, recursive, inProgress);
                inProgress.Remove(expr);
                return result;
            }
            if (expr.ParameterCount == 0)
            {
                return expr;
            }
            var changed = false;
            var paramList = new List<MathInfo>();
            foreach (var param in expr.Parameters)
            {
                var newParam = Substitute(param, recursive, inProgress);
                changed |= newParam != param;
                paramList.Add(newParam);
            }
            return changed ? expr.Replace(paramList) : expr;
        }

        public override string ToString()
        {
            return string.Join(", ", settings.Select(s => $"{s.Key} = {s.Value}"));
        }
    }
}
