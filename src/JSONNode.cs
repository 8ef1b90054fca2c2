// A child of a JSObject read by position (JSObject[int]): the child itself, with its key as name.
public class JSONNode : JSObject {
	public string name;

	public JSONNode(JSObject node, string name) : base(node) {
		this.name = name;
	}
}
