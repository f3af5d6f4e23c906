// Stand-in for Mono.Android's Java.Lang.Object: the base of the classes that Java calls back.
namespace Java.Lang
{
    public class Object
    {
    }
}
