// Stand-in for the Drop Bot runtime (programm/pc/start.mjs), which is not part of this code:
// it prints the arguments it was started with on one line and ends.
console.log(process.argv.slice(2).join(" "));
