// Stand-in for the WinRT printing namespaces that Weather imports: Windows only, and no member of
// them is used, so they are declared empty.
namespace Windows.Graphics.Printing
{
}

namespace Windows.Graphics.Printing.OptionDetails
{
}
