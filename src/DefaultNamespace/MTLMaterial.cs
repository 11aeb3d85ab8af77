/*
 * Holds one material's name and its ambient and diffuse texture map references.
 */
namespace DefaultNamespace
{
    public class MTLMaterial
    {
        public string name;
        public string map_Ka; // ambient
        public string map_Kd; // diffuse

        public MTLMaterial(string name)
        {
            this.name = name;
        }
    }
}
