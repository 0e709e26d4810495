// Stand-in for the bridge server: names its port on stderr, echoes stdin to stdout, exits 3 at end of input.
console.error('port '+process.argv[process.argv.indexOf('--port')+1]);
process.stdin.pipe(process.stdout);
process.stdin.on('end',()=>{ process.exitCode=3; });
