using gem2go.data;
using gem2go.data.json;
using Xamarin.Forms;
namespace Gem2Go
{
    public partial class App
    {

    }
}
