/*
 * Group entity with no data of its own. Its settings reader checks for a SETTINGS element
 * case-insensitively, throws otherwise, and moves the reader past it to the next content.
 */
using System;

using Microsoft.Xna.Framework;
using TeltaNex.Core;
using TeltaNex.Events;
using TeltaNex.Util;
using System.Xml;

namespace TeltaNex.Entities
{
    public class EntityGroup : EntityBase
    {
        public EntityGroup() : base( EntityTypeEnum.Group )
        {
        }

        public override void readSettings(XmlTextReader aReader)
        {
            if (aReader.Name.ToUpperInvariant() != "SETTINGS")
            {
                throw ( new Exception("Read error"));
            }
            aReader.Read();
            aReader.MoveToContent();
        }
    }
}
