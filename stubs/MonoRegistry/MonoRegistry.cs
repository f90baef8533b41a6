// Mends Mono's registry, the stand-in here for Windows' registry. Mono files each open key under its hive,
// path and access, so when several threads open the same key at once the first Close drops the entry of
// them all, and the others fail ("marked for deletion") or read an empty key. Windows' registry has no such
// limit, and SelnoTia.SendMails opens its settings key from five threads at once. The tests, as the host
// here, call MonoRegistry.MakeThreadSafe() once: every open key then gets an entry of its own.
using System;
using System.Collections;
using System.Reflection;

public static class MonoRegistry
{
    public static void MakeThreadSafe()
    {
        Type keyHandler = typeof(Microsoft.Win32.RegistryKey).Assembly.GetType("Microsoft.Win32.KeyHandler");
        FieldInfo keyToHandler = keyHandler?.GetField("key_to_handler", BindingFlags.NonPublic | BindingFlags.Static);
        if (keyToHandler == null)
            return;
        lock (keyHandler)
            keyToHandler.SetValue(null, new Hashtable((Hashtable)keyToHandler.GetValue(null)));
    }
}
