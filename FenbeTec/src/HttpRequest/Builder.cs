/*
 * Abstract factory: each subclass produces the request handler to run.
 */
using FenbeTec.HttpRequest;

namespace FenbeTec.HttpRequest
{
  abstract class Builder
  {
    public abstract RequestHandlerBase Create();
  }
}
