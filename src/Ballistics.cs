// Only named by a using line (Class1.cs); the namespace holds nothing the project calls.
namespace Ballistics
{
}
