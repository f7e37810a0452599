/*
 * Builds an entity through the given factory and writes its label and type name to debug output
 * before returning it.
 */
namespace TeltaNex.Entities
{
    public class EntityAssembler
    {
        public static EntityBase AssembleEntity(EntityFactory aFactory)
        {
            EntityBase lNewEntity = aFactory.createEntity();           
            
            System.Diagnostics.Debug.WriteLine("Created entity '" + lNewEntity.Base_Data.Label + "' (" + lNewEntity.getTypeName() + ")");
            return lNewEntity;
        }
           
    }
}
