/*
 * Keeps one parsed copy of config.json from the application folder in a static field. Load reads
 * and caches it, Save writes the cached copy back as indented camel-case JSON, and the properties
 * read from the cache. Load must have succeeded before User or DeviceType are read, because both
 * dereference the cached root directly.
 */
using Apewer;
using Newtonsoft.Json;
using System;
using System.IO.Ports;

namespace Data
{
    public static class Config
    {
        public static ConfigModel.Root Load(bool force = false)
        {
            // force rereads the file even when a copy is already cached, replacing it.
            if (force || _root == null)
            {
                // 从文件中读取.
                var file = StorageUtility.CombinePath(RuntimeUtility.ApplicationPath, "config.json");
                var text = StorageUtility.ReadFile(file, true).Text();
                var j = Json.From(text);
                // A failed parse throws and leaves any earlier cached root in place.
                if (j == null) throw new Exception("配置文件已丢失。");

                // 转化为 root/node 类型，方便编程.
                _root = j.Object<ConfigModel.Root>();
                if (_root == null) throw new Exception("配置文件无效。");
            }

            return _root;
        }

        public static void Save()
        {
            // Nothing is written until Load has produced a root.
            if (_root != null)
            {
                // 组织配置的 JSON.
                var file = StorageUtility.CombinePath(RuntimeUtility.ApplicationPath, "config.json");
                var j = Json.From(_root, false, -1, false);

                // JSON 接口转换为小驼峰格式的 JSON，保存到配置文件返回.
                if (j != null)
                {
                    j = j.Camel();
                    var text = j.ToString(true);    // 带换行与缩进的 JSON 字符串.
                    StorageUtility.WriteFile(file, true, text.Bytes());
                }
            }
        }

        /// <summary>
        /// 用户。
        /// </summary>
        public static string User => _root.User;

        /// <summary>
        /// RFID 设备类型。
        /// </summary>
        public static int DeviceType => _root.CardReaderType;

        /// <summary>
        /// 数据服务器。
        /// </summary>
        public static ConfigModel.DataClient DataClient => _root?.DataClient;

        /// <summary>
        /// 配置文件。
        /// </summary>
        private static ConfigModel.Root _root;
    }
}
