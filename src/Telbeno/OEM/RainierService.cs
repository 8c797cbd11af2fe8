namespace Rainier
{
    // The Rainier shop speaks the same REST protocol as Magento.
    public class RainierService : Magento.MagentoService
    {
    }
}
