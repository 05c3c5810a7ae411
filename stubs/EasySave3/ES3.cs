// Stand-in for Easy Save 3 (ES3, ES3Settings, [ES3NonSerializable]): a working replacement on a real file.
// A relative path lies under Application.persistentDataPath; no path means "SaveFile.es3". The file is a JSON
// object {key: {"__type": ..., "value": ...}} written with Newtonsoft.Json; values follow Unity's field rules
// (public and [SerializeField] fields, inherited ones too; not [NonSerialized], [ES3NonSerializable], properties).
// UnityEngine.Object references are kept by name and, on load, resolved to the object already held by the
// field if it has that name, else to the first loaded object of that type and name (Object.FindObjectsOfType).
// With EncryptionType.AES the whole file is AES-encrypted: salt and IV at its start, key from PBKDF2 of the password.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ES3NonSerializableAttribute : Attribute
{
}

public class ES3Settings
{
    public ES3.EncryptionType encryptionType;
    public string encryptionPassword;

    public ES3Settings(ES3.EncryptionType encryptionType, string encryptionPassword)
    {
        this.encryptionType = encryptionType;
        this.encryptionPassword = encryptionPassword;
    }
}

public static class ES3
{
    public enum EncryptionType { None, AES }

    const string DefaultFile = "SaveFile.es3";
    static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        ContractResolver = new UnityFieldResolver(),
        Converters = { new ObjectReferenceConverter() },
        TypeNameHandling = TypeNameHandling.Auto,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
    });

    public static void Save<T>(string key, T value, string filePath, ES3Settings settings)
    {
        JObject file = Read(filePath, settings) ?? new JObject();
        Type type = value?.GetType() ?? typeof(T);
        file[key] = new JObject
        {
            ["__type"] = type.FullName + "," + type.Assembly.GetName().Name,
            ["value"] = value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer),
        };
        string path = FullPath(filePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        byte[] bytes = Encoding.UTF8.GetBytes(file.ToString(Formatting.Indented));
        File.WriteAllBytes(path, IsAes(settings) ? Encrypt(bytes, settings.encryptionPassword) : bytes);
    }

    public static void LoadInto<T>(string key, string filePath, T obj, ES3Settings settings) where T : class
    {
        JObject file = Read(filePath, settings) ?? throw new FileNotFoundException("File \"" + FullPath(filePath) + "\" could not be found.");
        if (!(file[key] is JObject entry)) throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + filePath + "\".");
        using (JsonReader reader = entry["value"].CreateReader()) serializer.Populate(reader, obj);
    }

    public static bool KeyExists(string key, string filePath, ES3Settings settings) => Read(filePath, settings)?.ContainsKey(key) ?? false;

    public static bool FileExists(string filePath) => File.Exists(FullPath(filePath));

    public static void DeleteKey(string key)
    {
        JObject file = Read(DefaultFile, null);
        if (file == null || !file.Remove(key)) return;
        File.WriteAllText(FullPath(DefaultFile), file.ToString(Formatting.Indented));
    }

    static string FullPath(string filePath) => Path.GetFullPath(Path.Combine(Application.persistentDataPath, filePath ?? DefaultFile));

    static bool IsAes(ES3Settings settings) => settings != null && settings.encryptionType == EncryptionType.AES;

    static JObject Read(string filePath, ES3Settings settings)
    {
        string path = FullPath(filePath);
        if (!File.Exists(path)) return null;
        byte[] bytes = File.ReadAllBytes(path);
        if (bytes.Length == 0) return null;
        if (IsAes(settings)) bytes = Decrypt(bytes, settings.encryptionPassword);
        return JObject.Parse(Encoding.UTF8.GetString(bytes));
    }

    static byte[] Key(string password, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, 10000, HashAlgorithmName.SHA256, 32);

    static byte[] Encrypt(byte[] data, string password)
    {
        byte[] salt = RandomNumberGenerator.GetBytes(16);
        using Aes aes = Aes.Create();
        aes.Key = Key(password, salt);
        aes.GenerateIV();
        return salt.Concat(aes.IV).Concat(aes.EncryptCbc(data, aes.IV)).ToArray();
    }

    static byte[] Decrypt(byte[] data, string password)
    {
        if (data.Length < 48) throw new CryptographicException("Could not decrypt the file: it is not AES-encrypted.");
        using Aes aes = Aes.Create();
        aes.Key = Key(password, data.AsSpan(0, 16).ToArray());
        return aes.DecryptCbc(data.AsSpan(32), data.AsSpan(16, 16));
    }

    // Unity's field rules; objects are created without running a constructor when they have no parameterless one.
    class UnityFieldResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var fields = new List<MemberInfo>();
            bool engineValue = objectType.IsValueType && objectType.Namespace == "UnityEngine";
            for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (engineValue || ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsNotSerialized
                        && !f.IsDefined(typeof(ES3NonSerializableAttribute), true) && !typeof(Delegate).IsAssignableFrom(f.FieldType)))
                        fields.Add(f);
            return fields;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty p = base.CreateProperty(member, memberSerialization);
            p.Readable = p.Writable = true;
            return p;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract c = base.CreateObjectContract(objectType);
            if (!objectType.IsValueType && objectType.GetConstructor(Type.EmptyTypes) == null && !objectType.IsAbstract)
            {
                c.OverrideCreator = null;
                c.CreatorParameters.Clear();
                c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                c.DefaultCreatorNonPublic = false;
            }
            return c;
        }
    }

    class ObjectReferenceConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(UnityEngine.Object).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer s)
        {
            var o = value as UnityEngine.Object;
            if (o == null) writer.WriteNull();
            else writer.WriteValue(o.name);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer s)
        {
            if (!(reader.Value is string name)) return null;
            if (existingValue is UnityEngine.Object held && held != null && held.name == name) return held;
            // Only active objects in loaded scenes are searched, since Object.FindObjectsOfType
            // skips inactive objects and assets. With no match the field gets null. With several
            // objects of the same name, the first one found is used, whereas Easy Save itself
            // resolves references by the IDs its reference manager keeps.
            return UnityEngine.Object.FindObjectsOfType(objectType).FirstOrDefault(o => o.name == name);
        }
    }
}
