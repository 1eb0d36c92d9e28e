// The service jobs share the stand-ins, the data folder and static state of the program's classes: run tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
