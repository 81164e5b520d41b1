// A stand-in for WPF's PresentationCore, which doesn't run on this machine, for the player's tests
// alone: it holds just the type that the tested services name in a signature (MediaLibraryService.
// LoadCover returns it), so that their methods can be compiled when they run here. Nothing creates it.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}
