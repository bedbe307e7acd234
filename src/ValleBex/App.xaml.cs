using System.Net.Http;
using System.Windows;
using Newtonsoft.Json;

namespace ValleBex
{
    public partial class App : Application
    {
    }
}
