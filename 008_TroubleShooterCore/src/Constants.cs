// Imported by the actions; holds no members of its own.
namespace TroubleShooter.Core.Constants
{
}
