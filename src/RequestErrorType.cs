// Why a request got no usable answer (Processor.OnRequestError).
public enum RequestErrorType {
	ConnectionError,
	InvalidResponse
}
