/*
 * Holds a road as an ordered linked list of its nodes.
 */
using System.Collections.Generic;

public class RoadModel
{
	public LinkedList<RoadNodeModel> roadNodes = new LinkedList<RoadNodeModel>();

	public RoadModel(){
	}
}
