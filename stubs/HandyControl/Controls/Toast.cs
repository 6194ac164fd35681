// Stand-in for HandyControl's Toast type; the program only names it in a using alias.
namespace HandyControl.Controls
{
    public static class Toast
    {
    }
}
