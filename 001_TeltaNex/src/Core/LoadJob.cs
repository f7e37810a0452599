/*
 * Loads a scene hierarchy from an XML file in two steps. execute checks that the root element is
 * Evnezo:SceneHierarchy and passes the elements under it to EntityFactory.create. It keeps each
 * entity returned in a private holding group, then sets the status to Loaded. mountLoadedObjects
 * moves the held entities under the root entity, calls the callback with the first of them, and
 * sets LoadedAndMounted. Run before execute, it moves nothing and the callback gets null.
 */
using System;
using System.Xml;
using System.Threading;
using Microsoft.Xna.Framework;
using TeltaNex.Entities;

namespace TeltaNex.Core
{
    public class LoadJob
    {
        public delegate void LoadCompleteCallbackType(ref EntityBase aFirstEntity, Object aUserData);

        public enum LoadJobStatus : int
        {
            LoadJobStatusWaiting = 0,
            LoadJobStatusLoading = 1,
            LoadJobStatusLoaded = 2,
            LoadJobStatusLoadedAndMounted = 3
        }

        #region Private Members

        private LoadJobStatus iStatus;
        /// <summary>
        /// Serves only as the lock object for Status.
        /// </summary>
        private System.Threading.Mutex iStatusMutex = new System.Threading.Mutex();

        private EntityBase iRootEntity;
        /// <summary>
        /// Keeps parsed entities out of the scene until mountLoadedObjects moves them to
        /// iRootEntity.
        /// </summary>
        private EntityBase iHoldingEntity = new EntityGroup();
        private String iFilePath;
        private LoadCompleteCallbackType iCallback;
        private Object iUserData;
        private long iCreationFrameUID;
        private XmlTextReader iReader;

        #endregion

        #region Public Functions/Properties

        public LoadJob(EntityBase aRootEntity, String aFilePath, LoadCompleteCallbackType aCallback, Object aUserData)
        {
            iRootEntity = aRootEntity;
            iFilePath = aFilePath;
            iCallback = aCallback;
            iUserData = aUserData;
            iCreationFrameUID = Globals.CurrentFrameUID;
        }

        public LoadJobStatus Status
        {
            get
            {
                lock(iStatusMutex)
                {
                    return (iStatus);
                }
            }
            set
            {
                lock(iStatusMutex)
                {
                    iStatus = value;
                }
            }
        }

        public void execute()
        {
            Status = LoadJobStatus.LoadJobStatusLoading;

            //read the document

            //create a reader
            try
            {
                iReader = new XmlTextReader(iFilePath);

                iReader.Read();

                iReader.MoveToContent();
                // Any other root element aborts the load before an entity is created, and the
                // finally block still closes the file.
                if (iReader.Name != "Evnezo:SceneHierarchy")
                {
                    throw new Exception("Not a valid Evnezo Scene Hierarchy.");
                }	

                //move to the next element
                iReader.Read();
                iReader.MoveToContent();

                //parse the rest of this level of the document
                while ((iReader.Name != "") &&
                       (iReader.NodeType != XmlNodeType.EndElement))
                {
                    // The loop body never advances the reader itself, so the loop moves on only as
                    // far as EntityFactory.create reads; it stops at an empty name or an end tag.
                    EntityBase newEntity = EntityFactory.create(iReader);
                    if (newEntity != null)
                    {
                        iHoldingEntity.addChild(newEntity);
                    }
                }
                iReader.Close();
                iReader = null;
                // Reached only after a full parse; an exception leaves the status at Loading and
                // the holding group possibly part filled.
                Status = LoadJobStatus.LoadJobStatusLoaded;
            }
            finally
            {
                // A read error leaves the reader open; it is closed here so the file is not held.
                if (iReader != null)
                {
                    iReader.Close();
                    iReader = null;
                }
            }
        }

        public void mountLoadedObjects()
        {
            EntityBase firstloaded = null;
            // Taken before the move so the callback gets the first entity from the file; it stays
            // null when nothing was loaded.
            if (iHoldingEntity.Children.Count > 0)
            {
                firstloaded = iHoldingEntity.Children[0];
            }
            // Always takes index 0, so the loop ends only when addChild takes each child out of
            // the holding group's Children.
            while (iHoldingEntity.Children.Count > 0)
            {
                iRootEntity.addChild(iHoldingEntity.Children[0]);
            }

            if (iCallback != null)
            {
                iCallback(ref firstloaded, iUserData);
            }

            Status = LoadJobStatus.LoadJobStatusLoadedAndMounted;
        }

        public long CreationFrameUID
        {
            get
            {
                return (iCreationFrameUID);
            }
        }

        #endregion

    }
}
