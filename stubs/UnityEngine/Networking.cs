// Stand-in for Unity's networking and Addressables (not Unity's code): this machine is the host
// and the only player; writers and readers really write and read bytes; Addressables answers
// from the game stand-in's catalog.
using System.IO;

namespace UnityEngine.Networking
{
    public class NetworkIdentity : MonoBehaviour
    {
        public bool localPlayerAuthority;
    }

    public static class NetworkServer
    {
        public static bool active => true;
        /// <summary>Every object is already in the one world, so there is nothing to send.</summary>
        public static void Spawn(GameObject obj) { }
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        public void Write(int value) => new BinaryWriter(stream).Write(value);
        public byte[] ToArray() => stream.ToArray();
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;
        public NetworkReader(byte[] bytes) { reader = new BinaryReader(new MemoryStream(bytes)); }
        public int ReadInt32() => reader.ReadInt32();
    }
}

namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        internal T result;
        public T WaitForCompletion() => result;
    }

    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) =>
            new AsyncOperationHandle<T> { result = (T)(object)RoR2.GameCatalog.Load((string)key) };
    }
}
