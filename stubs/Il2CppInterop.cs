// Stand-in for Il2CppInterop, which wraps the game's IL2CPP objects: here they are plain .NET objects.
namespace Il2CppInterop.Runtime.InteropTypes;

public class Il2CppObjectBase
{
    public T TryCast<T>() where T : Il2CppObjectBase => this as T;
}
