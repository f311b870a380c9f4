using Zenlavik.Engine;
using Zenlavik.DataController;

namespace Zenlavik.WPF
{
}
