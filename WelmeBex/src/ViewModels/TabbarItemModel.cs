using WelmeBex.Utils;

namespace WelmeBex.ViewModels
{
}
