// Only named by a using line (BundleSelectMode.cs); the namespace holds nothing the project calls.
namespace IXTADOR.CameraEvents {
}
