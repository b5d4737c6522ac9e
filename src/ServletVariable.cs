/*
 * Wraps an ObjectServlet stub that serves one interface. Enabled instances subscribe to the static
 * CreateStubsCallback. Invoking that callback with a factory creates each stub and routes incoming
 * calls to ProcessMethod, which decodes the arguments into the matching ServletFunction's
 * parameter variables and then runs that function.
 */
using UnityEngine;
using hcore;

public class ServletVariable : ScriptVariable
{
    public ObjectServlet stub;

    [ReadOnly]
    public string interfaceName;

    [ReadOnly]
    public int serviceType;

    [ReadOnly]
    public ServletFunction[] functions;

    public delegate ObjectServlet CreateStubMethod(int serviceType, string interfaceName);

    public delegate void CreateStubs(CreateStubMethod method);
    static public CreateStubs CreateStubsCallback;

    protected void OnEnable()
    {
        CreateStubsCallback += CreateStub;
    }

    protected void OnDisable()
    {
        CreateStubsCallback -= CreateStub;
    }

    private void CreateStub(CreateStubMethod method)
    {
        stub = method(serviceType, interfaceName);
        stub.process = ProcessMethod;
    }

    /// <summary>
    /// An incoming call whose method_id matches no function is neither read nor run.
    /// </summary>
    private void ProcessMethod(NetInStream ins, NetOutStream os, int method_id, byte service_type)
    {
        foreach (var func in functions)
        {
            if (func.methodId == method_id)
            {
                // 读取数据
                int len = ins.ReadCount();
                for (int i = 0; i < len; i++)
                {
                    // Each entry starts with one value that packs the field index and the wire
                    // type; Serializer splits them apart.
                    var index_type = (ushort)ins.ReadCount();
                    var index = Serializer.ParseFieldIndex(index_type);
                    var type = Serializer.ParseDataType(index_type);

                    var funParam = func.getParamByIndex(index);
                    if (funParam != null)
                    {
                        object buff = null;
                        // Decodes from the wire type into the receiving variable's own type.
                        Serializer.Load(ins, type, funParam.variable.getType(), ref buff);
                        funParam.variable.setValue(buff);
                    }
                    else
                    {
                        LogSystem<GameLog>.Warn("param not found!" + index);
                        // Skipping the unknown field's bytes leaves the stream positioned at the
                        // next entry.
                        Serializer.SkipBuffer(type, ins);
                    }
                }
                // Runs only after every entry is read, so the function sees all of its parameters.
                func.Run();

                break;
            }
        }
    }

    public override object getValue()
    {
        return stub;
    }
}
