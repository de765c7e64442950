/*
 * Declares an empty class with no fields, properties or methods.
 */
namespace GarveVia.Code
{
    public class GarveViaDependencyServices
    {
    }
}
