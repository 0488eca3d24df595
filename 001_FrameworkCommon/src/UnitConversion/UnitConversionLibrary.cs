namespace Framework.Common.UnitConversion
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Interfaces.CommonDataStructures;
    using Interfaces.UnitConversion;

    public class UnitConversionLibrary
    {
        /// <summary>
        /// Ordered by PathCost so the heap always yields the cheapest pending unit.
        /// </summary>
        private class UnitVertex : IComparable<UnitVertex>
        {
            public readonly Unit EndUnit;
            public int PathCost;
            public bool Visited;

            public UnitVertex Previous;

            // Note the conversion that will get us to this node
            public UnitConversionEntry Conversion;

            public UnitVertex(Unit endUnit, int pathCost)
            {
                this.EndUnit = endUnit;
                this.PathCost = pathCost;
                this.Visited = false;
                this.Previous = null;
            }

            public int CompareTo(UnitVertex other)
            {
                if (other == null)
                {
                    throw new ArgumentNullException("other");
                }

                return this.PathCost.CompareTo(other.PathCost);
            }
        }

        private IUnitConversionDataStoreRead _unitConversionDataStoreReadInstance;

        public UnitConversionLibrary(IUnitConversionDataStoreRead unitConversionDataStore)
        {
            _unitConversionDataStoreReadInstance = unitConversionDataStore;
        }

        /// <summary>
        /// ComputeConversion copies this field into a local first, so one search keeps using one
        /// store even if the store is swapped meanwhile.
        /// </summary>
        protected void UpdateUnitConversionDataStoreReadInstance(IUnitConversionDataStoreRead unitConversionDataStore)
        {
            _unitConversionDataStoreReadInstance = unitConversionDataStore;
        }

        public IConversionFunction ComputeConversion(int fromUnit, int toUnit)
        {
            var unitConversionDataStore = _unitConversionDataStoreReadInstance;

            // Holds each unit's heap entry so a cheaper cost found later can update that entry.
            Dictionary<int, PriorityHeapEntry<UnitVertex>> unitsSeen = new Dictionary<int, PriorityHeapEntry<UnitVertex>>();

            PriorityHeap<UnitVertex> pendingUnits = new PriorityHeap<UnitVertex>();

            UnitVertex currentVertex = new UnitVertex(
                    unitConversionDataStore.GetUnitById(fromUnit),
                    0);

            // Now insert the very first vertex, which has a cost of zero because it is our starting node
            PriorityHeapEntry<UnitVertex> currentHeapEntry = new PriorityHeapEntry<UnitVertex>(currentVertex);
            unitsSeen.Add(currentVertex.EndUnit.UnitId, currentHeapEntry);
            pendingUnits.Enqueue(currentHeapEntry);

            IConversionFunction aggregateConversion;

            // This is Dijkstra's algorithm.
            while (pendingUnits.Count > 0)
            {
                // Get the next vertex to process
                currentVertex = pendingUnits.DequeueHeapEntry().Value;
                currentVertex.Visited = true;

                // See if we have found the target unit...we are done.
                if (currentVertex.EndUnit.UnitId == toUnit)
                {
                    // Dequeued with the lowest cost, so its path is final. When fromUnit equals
                    // toUnit this happens at once and the result is the identity 1.0, 0.0.
                    break;
                }

                // Visit all of the neighbors(valid conversions that take the quantity to a unit)
                //  and update costs to get to those new units.  We will now either add a new
                //  unit to our "seen" list by creating an unvisited UnitVertex and adding
                //  it to the unitsSeen collection, or we will update the existing entry.
                foreach (UnitConversionEntry nextConversion in unitConversionDataStore.GetConversionsByInputUnitId(currentVertex.EndUnit.UnitId))
                {
                    Unit nextUnit = unitConversionDataStore.GetUnitById(nextConversion.OutputUnitId);

                    PriorityHeapEntry<UnitVertex> nextNode;
                    unitsSeen.TryGetValue(nextUnit.UnitId, out nextNode);

                    // Calculate the path cost, which is the total to include the current step
                    if (nextNode == null)
                    {
                        // The object initializer runs after the constructor, so the int.MaxValue
                        // cost is replaced by pathCost before enqueueing.
                        int pathCost = currentVertex.PathCost + Cost(nextConversion);
                        // This is a unit we haven't seen, so create it and add it to our list of seen ones
                        unitsSeen.Add(
                            nextUnit.UnitId,
                            pendingUnits.Enqueue(new UnitVertex(nextUnit, int.MaxValue)
                            {
                                Previous = currentVertex,
                                Conversion = nextConversion,
                                PathCost = pathCost
                            }));
                    }
                    else if (!nextNode.Value.Visited)
                    {
                        // If this node has not been visited, see if it is a better cost (needs update)
                        // Note that we currently only support one-way links, so we don't have to check 
                        // for a cycle.  I.E.  if (currentVertex != targetVertex) is a condition we should
                        // add unless we start supporting two-way links...in which case the nodes would
                        // be both each other's neighbors and we'd start an infinite loop.
                        int pathCost = currentVertex.PathCost + Cost(nextConversion);
                        // Only a strictly cheaper path replaces the current one. On a tie, the
                        // conversion found first is kept.
                        if (pathCost < nextNode.Value.PathCost)
                        {
                            // This is a cheaper way to get to this node.  Update links so it has chained to the current
                            // node as it's previous node, and use the associated conversion function specified.  Also
                            // update the aggregate cost.
                            nextNode.Value.Previous = currentVertex;
                            nextNode.Value.Conversion = nextConversion;
                            nextNode.Value.PathCost = pathCost;
                            // The cost was lowered in place, so the heap is told through
                            // UpdateEntry.
                            pendingUnits.UpdateEntry(nextNode);
                        }
                    }
                }
            }

            // If the heap empties without reaching toUnit, currentVertex is the last unit
            // dequeued. The check below then fails and null is returned.
            aggregateConversion = null;

            // Trace back through the priority heap and reconstruct
            //  the multiplication of all of the cheapest conversion functions to derive the final conversion.
            // If the priority heap contains the target unit, then we can create a valid conversion to get to it
            if (currentVertex.EndUnit.UnitId == toUnit)
            {
                // Set up the base case
                aggregateConversion = new LinearConversion(1.0, 0.0);

                // Walks from the target back to the start unit, which has no Previous. The last
                // hop is composed first.
                while (currentVertex.Previous != null)
                {
                    IConversionFunction nextFunction = GetConversionFunctionForConversionEntry(currentVertex.Conversion);
                    aggregateConversion = aggregateConversion.ComposeWith(nextFunction);

                    currentVertex = currentVertex.Previous;
                }
            }

            // return it.  We can now convert the value.
            return aggregateConversion;
        }

        private static IConversionFunction GetConversionFunctionForConversionEntry(
            UnitConversionEntry unitConversionEntry)
        {
            IConversionFunction nextFunction = null;
            // Offset is used only together with Multiplier, and a missing Offset counts as 0. A
            // non-custom entry without Multiplier gives null.
            if (unitConversionEntry.IsCustomConversionAlgorithm)
            {
                // Custom conversion algorithm
                nextFunction = new ComplexConversion();
            }
            else
            {
                if (unitConversionEntry.Multiplier != null)
                {
                    if (unitConversionEntry.Offset != null)
                    {
                        nextFunction = new LinearConversion(
                            (double) unitConversionEntry.Multiplier,
                            (double) unitConversionEntry.Offset);
                    }
                    else
                    {
                        nextFunction = new LinearConversion(
                            (double) unitConversionEntry.Multiplier,
                            0.0);
                    }
                }
            }
            return nextFunction;
        }

        private static int Cost(UnitConversionEntry conversion)
        {
            // A custom step costs as much as 100 linear ones. A chain of 3 linear steps (cost 3)
            // beats a single custom step (cost 100).
            return conversion.IsCustomConversionAlgorithm ? 100 : 1;
        }

        public bool CanConvert(int fromUnitId, int toUnitId)
        {
            // Runs the full path search, the same work as a conversion.
            return ComputeConversion(fromUnitId, toUnitId) != null;
        }

        public double Convert(double value, int fromUnitId, int toUnitId)
        {
            return ComputeConversion(fromUnitId, toUnitId).Convert(value);
        }

        public void Convert(Collection<TimeValuePair> values, int fromUnitId, int toUnitId)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            IConversionFunction conversionFunction = ComputeConversion(fromUnitId, toUnitId);
            // With no conversion path, the values are left unchanged.
            if (conversionFunction == null)
            {
                return;
            }

            for (int index = 0; index < values.Count; index++)
            {
                TimeValuePair pair = values[index];
                pair.Value = conversionFunction.Convert(pair.Value);
                // Assigned back so the new value is stored even when TimeValuePair is a value
                // type.
                values[index] = pair;
            }
        }

        public object Convert(object value, int fromUnitId, int toUnitId)
        {
            // The value must box a double. Unboxing any other numeric type throws
            // InvalidCastException.
            return ComputeConversion(fromUnitId, toUnitId).Convert((double) value);
        }

        public void Convert(TransportDataObject transportData, TopicConversion[] topicConversions)
        {
            // Null input does nothing.
            if (transportData == null || topicConversions == null)
            {
                return;
            }

            // ToDictionary throws ArgumentException if two conversions share a TopicId.
            var topicConversionDictionary = topicConversions.ToDictionary(topicConversion => topicConversion.TopicId);

            foreach (DeviceDataCollection deviceCollection in transportData.Devices)
            {
                foreach (TopicDataCollection topicCollection in deviceCollection)
                {
                    TopicConversion conversion;

                    // Topics without a matching conversion, or without a path between the units,
                    // keep their values.
                    if (topicConversionDictionary.TryGetValue(topicCollection.TopicId, out conversion))
                    {
                        // The path is searched again for each matching topic collection.
                        IConversionFunction conversionFunction = ComputeConversion(conversion.FromUnitId, conversion.ToUnitId);
                        if (conversionFunction != null)
                        {
                            for (int index = 0; index < topicCollection.Count; index++)
                            {
                                TimeValuePair pair = topicCollection[index];
                                pair.Value = conversionFunction.Convert(pair.Value);
                                topicCollection[index] = pair;
                            }
                        }
                    }
                }
            }
        }

        public Unit GetUnit(int unitId)
        {
            return _unitConversionDataStoreReadInstance.GetUnitById(unitId);
        }

        public IEnumerable<Unit> GetAllUnits()
        {
            return _unitConversionDataStoreReadInstance.GetAllUnits();
        }

        public IEnumerable<UnitConversionEntry> GetAllConversions()
        {
            return _unitConversionDataStoreReadInstance.GetAllConversions();
        }

        /// <summary>
        /// Only follows conversions in their stated direction. Units that convert only into this
        /// unit are not included.
        /// </summary>
        public IEnumerable<Unit> GetUnitsCompatibleWithUnit(int unitId)
        {
            // This is implemented along the lines of a "find all reachable nodes in Graph".  The implementation discovers
            // all units (not just the directly connected ones, with potentially intermediate units).

            HashSet<int> reachedSoFar = new HashSet<int> {unitId};

            // The start unit is seeded first so a cycle back to it ends the recursion.
            AppendUnitsReachableFrom(reachedSoFar, unitId);

            // Removed so the result excludes the unit itself.
            reachedSoFar.Remove(unitId);

            // Each id costs one store lookup.
            return (from commonUnitId in reachedSoFar select GetUnit(commonUnitId)).ToList();
        }

        // recursive
        private void AppendUnitsReachableFrom(HashSet<int> reachedSoFar, int unitId)
        {
            foreach (UnitConversionEntry conversionEntry in _unitConversionDataStoreReadInstance.GetConversionsByInputUnitId(unitId))
            {
                // Each unit is expanded once, which ends the recursion on cycles. Recursion depth
                // grows with the longest chain of newly reached units.
                if (!reachedSoFar.Contains(conversionEntry.OutputUnitId))
                {
                    reachedSoFar.Add(conversionEntry.OutputUnitId);
                    AppendUnitsReachableFrom(reachedSoFar, conversionEntry.OutputUnitId);
                }
            }
        }
    }
}
