/*
 * Directional focus graph over push buttons. Each Node links to up to four neighbours, and
 * CurrentNode marks the focused button. moveToNeighbour follows one link from CurrentNode. It is
 * rate-limited by a delay that shrinks as urgency rises and is measured against
 * Globals.LatestGameTime, which must be set before it is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Entities;
using TeltaNex.Events;

namespace TeltaNex.Core
{
    public class PushButtonMesh
    {
        public enum PushButtonMeshSide
        {
            PushButtonMeshSideLeft = 0,
            PushButtonMeshSideRight = 1,
            PushButtonMeshSideAbove = 2,
            PushButtonMeshSideBelow = 3
        }

        /// <summary>
        /// Each of the four links is set on its own, so a link from A to B does not imply one back
        /// from B to A.
        /// </summary>
        public class Node
        {
            public Node(EntityPushButton aButton)
            {
                Button = aButton;
            }

            public EntityPushButton Button = null;
            public Node Neighbour_Left = null;
            public Node Neighbour_Right = null;
            public Node Neighbour_Above = null;
            public Node Neighbour_Below = null;
        }

        private const int MINIMUM_MOVE_DELAY = 150; // ms
        private const int ADDITIONAL_MOVE_DELAY = 250; // ms

        public void moveToNeighbour(PushButtonMeshSide aSide, float aUrgency)
        {
            float v_move_delay;

            // With no current node there is nothing to move from, and the call also leaves the
            // move timestamp alone.
            if (CurrentNode == null)
            {
                return;
            }

            // Urgency 0 gives 150+250 = 400 ms, 0.5 gives 275 ms and 1 gives 150 ms; urgency above
            // 1 pushes the delay below 150.
            v_move_delay = MINIMUM_MOVE_DELAY + (ADDITIONAL_MOVE_DELAY - (ADDITIONAL_MOVE_DELAY * aUrgency)); 

            // Requests arriving before the delay has passed since the last accepted move are
            // dropped.
            if ((Globals.LatestGameTime.TotalGameTime.TotalMilliseconds - iPreviousMoveTime) < v_move_delay)
            {
                return;
            }

            // The timestamp is taken before the neighbour check, so a move toward a missing
            // neighbour still restarts the delay.
            iPreviousMoveTime = Globals.LatestGameTime.TotalGameTime.TotalMilliseconds;

            switch (aSide)
            {
                case PushButtonMeshSide.PushButtonMeshSideLeft:
                {
                    if (CurrentNode.Neighbour_Left == null)
                    {
                        break;
                    }

                    CurrentNode = CurrentNode.Neighbour_Left;
                    break;
                }
                case PushButtonMeshSide.PushButtonMeshSideRight:
                {
                    if (CurrentNode.Neighbour_Right == null)
                    {
                        break;
                    }

                    CurrentNode = CurrentNode.Neighbour_Right;
                    break;
                }
                case PushButtonMeshSide.PushButtonMeshSideAbove:
                {
                    if (CurrentNode.Neighbour_Above == null)
                    {
                        break;
                    }

                    CurrentNode = CurrentNode.Neighbour_Above;
                    break;
                }
                case PushButtonMeshSide.PushButtonMeshSideBelow:
                {
                    if (CurrentNode.Neighbour_Below== null)
                    {
                        break;
                    }

                    CurrentNode = CurrentNode.Neighbour_Below;
                    break;
                }
            }
        }

        /// <summary>
        /// At 0 the first move is accepted once total game time reaches the delay.
        /// </summary>
        private double iPreviousMoveTime = 0.0;

        private Node iCurrentNode = null;

        public Node CurrentNode
        {
            get { return iCurrentNode; }
            set { iCurrentNode = value; }
        }
    }
}
