/*
 * Persists two user settings, auto-start and the close action, as JSON in setting.json beside the
 * executable, and mirrors AutoStart into the current user's Run registry key. Settings load once
 * in the constructor and SaveSettings writes them back; both then resynchronise the Run entry.
 * Every file, JSON or registry failure is swallowed, which leaves the in-memory values as they
 * were.
 */
using System;
using System.IO;
using System.Text.Json;
using Microsoft.Win32;
using HWiNFO_Monitor.Models.Enums;

namespace HWiNFO_Monitor.Services
{
    // 设置服务实现
    public class SettingService : ISettingService
    {
        /// <summary>
        /// Kept next to the executable, so a start from the Run entry, whose current directory is
        /// elsewhere, finds the same file.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setting.json");

        /// <summary>
        /// Opened under HKEY_CURRENT_USER, so the auto-start entry applies only to the current
        /// Windows user.
        /// </summary>
        private const string RegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Serves both as the Run value name and as the executable's file name.
        /// </summary>
        private const string AppName = "HWiNFO_Monitor";

        public bool AutoStart { get; set; }
        public CloseAction CloseAction { get; set; }

        public SettingService()
        {
            // A missing file leaves the defaults (AutoStart false, CloseAction's default value)
            // and does not touch the registry.
            LoadSettings();
        }

        private void LoadSettings()
        {
            if (File.Exists(SettingsFile))
            {
                try
                {
                    var json = File.ReadAllText(SettingsFile);
                    // Unknown JSON properties are ignored and absent ones keep their defaults.
                    // Malformed JSON throws, and the catch below keeps the current values.
                    var settings = JsonSerializer.Deserialize<Settings>(json);

                    if (settings != null)
                    {
                        // After the file is applied, the Run entry is rewritten to match
                        // AutoStart, so an entry added or removed outside the app is reset on the
                        // next start.
                        AutoStart = settings.AutoStart;
                        CloseAction = settings.CloseAction;
                    }

                    // 始终检查注册表状态（可能被外部修改）
                    UpdateAutoStartRegistry();
                }
                catch
                {
                    // 设置加载失败时使用默认值
                }
            }
        }

        public void SaveSettings()
        {
            try
            {
                var settings = new Settings
                {
                    AutoStart = AutoStart,
                    CloseAction = CloseAction
                };

                var json = JsonSerializer.Serialize(settings);
                // Overwrites the whole file. The registry is updated only after the write
                // succeeds.
                File.WriteAllText(SettingsFile, json);

                UpdateAutoStartRegistry();
            }
            catch
            {
                // 忽略保存失败
            }
        }

        private void UpdateAutoStartRegistry()
        {
            try
            {
                // OpenSubKey returns null when the key cannot be opened, and the null-conditional
                // calls below then do nothing.
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKey, true))
                {
                    string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{AppName}.exe");

                    if (AutoStart)
                    {
                        // The path is quoted so that an install path containing spaces is read as
                        // one command.
                        key?.SetValue(AppName, $"\"{exePath}\"");
                    }
                    else
                    {
                        key?.DeleteValue(AppName, false); // 不抛出异常
                    }
                }
            }
            catch
            {
                // 忽略注册表操作失败
            }
        }

        // 用于序列化的内部类
        private class Settings
        {
            /// <summary>
            /// Only these two properties are written; System.Text.Json stores the enum as its
            /// number by default.
            /// </summary>
            public bool AutoStart { get; set; }
            public CloseAction CloseAction { get; set; }
        }
    }
}
