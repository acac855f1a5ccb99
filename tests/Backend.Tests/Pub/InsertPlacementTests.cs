/*
 * Checks the sort order that Ixp3Insert.GetSortOrder gives nodes inserted from an ixp3 file. The
 * third constructor argument selects insertion as a child (true) or as a sibling (false). The
 * second GetSortOrder argument is true for the first inserted node and false for nested nodes,
 * whose order comes from the index. The nodes are DispatchProxy fakes that answer only SortOrder,
 * NextSibling and ChildNodes, so touching any other member fails the test.
 */
using System;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Pub.Main.Logic;
using Xunit;

namespace Backend.Tests.Pub
{
    /// <summary>
    /// Nodes inserted from an ixp3 file (dropped on a node of the publication tree) are placed by
    /// their sort order: as children after the last child, or as siblings in the gap after the
    /// selected node; their own children follow each other from 1.
    /// </summary>
    public class InsertPlacementTests
    {
        [Fact]
        public void AsChild_TheFirstNodeGoesAfterTheLastChild()
        {
            var parent = Node(2, children: new[] { Node(1), Node(7) });

            // The last child has order 7, so the new node gets 7 + 1 = 8.
            Assert.Equal(8, new Ixp3Insert(null, parent, true).GetSortOrder(parent, true, 0));
        }

        [Fact]
        public void AsChild_UnderANodeWithoutChildren_TheNodeFollowsTheGivenOrder()
        {
            // An empty collection, not null, gives 1.
            var parent = Node(2, children: new IPubNode[0]);

            Assert.Equal(1, new Ixp3Insert(null, parent, true).GetSortOrder(parent, true, 0));
        }

        [Fact]
        public void AsSibling_TheFirstNodeTakesTheMiddleOfTheGapToTheNextSibling()
        {
            IPubNode four = Node(4);
            var selected = Node(3, () => four);

            // The gap between 3 and its next sibling 4 is split: (3 + 4) / 2 = 3.5.
            Assert.Equal(3.5, new Ixp3Insert(null, selected, false).GetSortOrder(selected, true, 0));
        }

        [Fact]
        public void AsSibling_OfTheLastNode_TheNodeGoesOneAfterIt()
        {
            var selected = Node(3);

            // With no next sibling, the result is 3 + 1 = 4.
            Assert.Equal(4, new Ixp3Insert(null, selected, false).GetSortOrder(selected, true, 0));
        }

        [Fact]
        public void AsSibling_LaterNodesHalveTheGapAfterTheNodesInsertedBefore()
        {
            // The tree as the nodes go in: 3, (3.5), (3.75), 4.
            IPubNode four = Node(4);
            // The lambdas read captured locals, so reassigning those locals changes what
            // NextSibling returns between calls, as each insertion would.
            IPubNode threeSevenFive = Node(3.75, () => four);
            IPubNode afterThreeFive = four;
            IPubNode threeFive = Node(3.5, () => afterThreeFive);
            IPubNode afterSelected = four;
            var selected = Node(3, () => afterSelected);
            var insert = new Ixp3Insert(null, selected, false);

            Assert.Equal(3.5, insert.GetSortOrder(selected, true, 0));
            afterSelected = threeFive;
            // The node inserted before now sits at 3.5, so the result is (3.5 + 4) / 2 = 3.75, and
            // the next one is (3.75 + 4) / 2 = 3.875.
            Assert.Equal(3.75, insert.GetSortOrder(selected, true, 0));
            afterThreeFive = threeSevenFive;
            Assert.Equal(3.875, insert.GetSortOrder(selected, true, 0));
        }

        [Fact]
        public void NestedNodes_FollowEachOtherUnderTheirNewParent()
        {
            var selected = Node(3);
            var insert = new Ixp3Insert(null, selected, false);

            Assert.Equal(1, insert.GetSortOrder(selected, false, 0));
            // Nested nodes get index + 1, whatever the selected node's order is.
            Assert.Equal(2, insert.GetSortOrder(selected, false, 1));
        }

        private static IPubNode Node(double sortOrder, Func<IPubNode> next = null, IPubNode[] children = null)
        {
            // When children is null, ChildNodes returns null, which is not the same as the empty
            // collection in the child test.
            PubNodeCollection childNodes = null;
            if (children != null)
            {
                childNodes = new PubNodeCollection();
                foreach (var child in children) childNodes.Add(child);
            }
            return FakeNode.Create((method, args) =>
            {
                switch (method.Name)
                {
                    // Property getters reach the proxy as calls to their get_ methods.
                    case "get_SortOrder": return sortOrder;
                    case "get_NextSibling": return next?.Invoke();
                    case "get_ChildNodes": return childNodes;
                    default: throw new NotSupportedException(method.Name);
                }
            });
        }

        public class FakeNode : DispatchProxy
        {
            private Func<MethodInfo, object[], object> _handler;

            public static IPubNode Create(Func<MethodInfo, object[], object> handler)
            {
                // The proxy instance derives from FakeNode, so the cast lets the handler be set
                // after it is created.
                var fake = DispatchProxy.Create<IPubNode, FakeNode>();
                ((FakeNode)(object)fake)._handler = handler;
                return fake;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                return _handler(targetMethod, args);
            }
        }
    }
}
