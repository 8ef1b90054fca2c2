// Called with a server's answer: its text and the parsed JSON.
public delegate void Callback(string response, JSObject data);
