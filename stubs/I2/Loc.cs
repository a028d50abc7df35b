// Stand-in for the I2 localization namespace that the title menu names: nothing of it is used.
namespace I2.Loc
{
}
