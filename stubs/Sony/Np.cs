// Stand-in for the PlayStation SDK namespace that the title menu names: nothing of it is used.
namespace Sony.Np
{
}
