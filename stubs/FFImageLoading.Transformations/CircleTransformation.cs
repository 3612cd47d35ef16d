// Stand-in for Xamarin.FFImageLoading.Transformations (FFImageLoading.Transformations.CircleTransformation):
// tells the image loader to crop the image to a circle.
namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
    }
}
