/*
 * Defines how plug-ins report changes. An UpdateHandler gets the sender and an UpdateEventArgs,
 * which carries the plug-in's fixed ID and a collection of what changed. The raiser fills that
 * collection after construction, as SampleMenu adds AnnouncementNumber.
 */
using System;
using System.Collections.ObjectModel;

namespace Framework.PluginInterface
{
    public delegate void UpdateHandler(object sender, UpdateEventArgs args);

    public enum UpdateObject { AnnouncementNumber }

    /// <summary>
    /// What a plug-in has updated
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
        private int id = -1;
        private Collection<UpdateObject> updateObjects = new Collection<UpdateObject>();

        public UpdateEventArgs(int id)
        {
            this.id = id;
        }

        // ID of the plug-in
        public int ID
        {
            get
            {
                return id;
            }
        }

        public Collection<UpdateObject> UpdateObjects
        {
            get
            {
                return updateObjects;
            }
        }
    }
}
