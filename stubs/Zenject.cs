// Stand-in for Zenject: the attribute and the container type only. The host sets the [Inject]
// members itself, as a scene context would.
namespace Zenject
{
    public class InjectAttribute : System.Attribute { }

    public class DiContainer { }
}
