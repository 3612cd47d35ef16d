// Stand-in for Xamarin.FFImageLoading (FFImageLoading.ITransformation): a change the image loader
// makes to a loaded image before it is shown (CircleTransformation crops it to a circle).
namespace FFImageLoading
{
    public interface ITransformation
    {
    }
}
